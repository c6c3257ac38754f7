/*
 * Parses a binary model record from a reader into drive identity, version and rating fields, and
 * always reports the drive type as P3. The constructor reads a 32-bit identifier, reverses its
 * byte order and XORs it with a fixed constant. The upper 24 bits of the result must then be zero,
 * and the low byte must name a supported scheme. An invalid identifier leaves IsValid false and
 * every other field at its default. A supported scheme is decoded by reading its fields in a fixed
 * order.
 */
using System;
using System.IO;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Extensions;

namespace BelsaBex.Communications.Discovery;

public class ModelInfo : IModelInfo
{
    /// <summary>
    /// XORed against the byte-reversed identifier, whose upper three bytes must match this constant
    /// exactly.
    /// </summary>
    private const uint Drf = 0x4452_4600;

    public Version IoVersion { get; private set; } = new(0, 0, 0, 0);

    public Version PsVersion { get; private set; } = new(0, 0, 0, 0);

    public Version DatabaseVersion { get; private set; } = new(0, 0, 0, 0);

    public ModelInfo(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        this.Id = reader.ReadUInt32();

        // The constant's low byte is zero, so the low byte of value is the reversed identifier's
        // low byte unchanged, and that byte is the scheme number.
        var value = this.Id.ReverseEndianness() ^ Drf;

        // check upper 24 bits
        if ((value & 0xFFFFFF00) != 0)
        {
            this.IsValid = false;

            return;
        }

        // Only schemes listed in SupportedSchemes pass. On failure the reader is left just after
        // the identifier.
        if (!Enum.IsDefined(typeof(SupportedSchemes), value))
        {
            this.IsValid = false;

            return;
        }

        this.IsValid = true;

        switch (value)
        {
            case (uint)SupportedSchemes.Scheme0:
                this.DecodeScheme0(reader);
                break;
            default:
                this.IsValid = false;

                throw new InvalidOperationException($"Failed to decode scheme {value}");
        }
    }

    /// <summary>
    /// False when the identifier check fails, in which case no further bytes are read.
    /// </summary>
    public bool IsValid { get; }

    public OptiDriveType DriveType => OptiDriveType.P3;

    public ushort IoChecksum { get; private set; }

    public ushort PsChecksum { get; private set; }

    public ushort IdCode { get; private set; }

    public int BrandingCode { get; private set; }

    public ulong SerialNumber { get; private set; }

    public ushort IoHardwareId { get; private set; }

    public ushort PowerHardwareId { get; private set; }

    public byte Size { get; private set; }

    public byte OutputPhases { get; private set; }

    public byte InputPhases { get; private set; }

    public DutyRating Duty { get; private set; }

    public byte IpRating { get; private set; }

    public ushort RatedVoltage { get; private set; }

    public ushort MaxVoltage { get; private set; }

    public decimal RatedCurrent { get; private set; }

    public decimal MaxCurrent { get; private set; }

    public decimal RatedPowerKw { get; private set; }

    public decimal RatedPowerHp { get; private set; }

    public PowerlineFrequency RegionFrequency { get; private set; }

    public KeypadTypes KeypadType { get; private set; }

    public byte NumberOfOptionSlots { get; private set; }

    public ushort RatingCode { get; private set; }

    public ushort ExtendedRatingCode { get; private set; }

    public ushort MaxDcBusVoltage { get; private set; }

    public ushort MaxDcBusRipple { get; private set; }

    internal uint HeaderSize { get; set; }

    internal uint Id { get; set; }

    /// <summary>
    /// Reads every field in strict sequence, so changing the order or width of any read shifts all
    /// the fields after it.
    /// </summary>
    private void DecodeScheme0(BinaryReader reader)
    {
        Version GetVersion(uint value)
        {
            // Splits a packed version starting with the most significant byte: 0x01020304 becomes
            // 1.2.3.4.
            return new Version((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        // The header size is compared with the stream length only for a MemoryStream, and an
        // ArgumentException is thrown if that stream is shorter. Other stream types skip the
        // check.
        this.HeaderSize = reader.ReadUInt16();

        if (reader.BaseStream is MemoryStream memoryStream && memoryStream.Length < this.HeaderSize)
        {
            throw new ArgumentException($"{nameof(reader)}");
        }

        this.IoVersion = GetVersion(reader.ReadUInt32());
        this.PsVersion = GetVersion(reader.ReadUInt32());
        this.DatabaseVersion = GetVersion(reader.ReadUInt32());
        this.IoChecksum = reader.ReadUInt16();
        this.PsChecksum = reader.ReadUInt16();

        // PS hardware ID <- seems not needed
        reader.ReadUInt16();

        this.IdCode = reader.ReadUInt16();
        this.BrandingCode = reader.ReadUInt16();
        this.SerialNumber = reader.ReadUInt64();

        this.IoHardwareId = reader.ReadUInt16();
        this.PowerHardwareId = reader.ReadUInt16();
        this.Size = reader.ReadByte();

        // The high nibble holds the output phases and the low nibble the input phases. For
        // example, 0x31 gives 3 output and 1 input, and a zero nibble is treated as 3.
        var holder = reader.ReadByte();

        this.OutputPhases = (byte)((holder & 0xF0) >> 4);
        this.InputPhases = (byte)(holder & 0x0F);

        if (this.OutputPhases == 0)
        {
            this.OutputPhases = 3;
        }

        if (this.InputPhases == 0)
        {
            this.InputPhases = 3;
        }

        this.Duty = (DutyRating)reader.ReadByte();
        this.IpRating = reader.ReadByte();

        this.RatedVoltage = reader.ReadUInt16();
        this.MaxVoltage = reader.ReadUInt16();
        // Ratings are stored as scaled integers: currents and hp in tenths and kW in hundredths. A
        // raw current of 125 gives 12.5, and a raw kW value of 75 gives 0.75.
        this.RatedCurrent = reader.ReadUInt16() / 10M;
        this.MaxCurrent = reader.ReadUInt16() / 10M;
        this.RatedPowerKw = reader.ReadUInt16() / 100M;
        this.RatedPowerHp = reader.ReadUInt16() / 10M;

        this.RegionFrequency = (PowerlineFrequency)reader.ReadByte();
        this.KeypadType = (KeypadTypes)reader.ReadByte();
        this.NumberOfOptionSlots = reader.ReadByte();

        // reserved
        reader.ReadByte();

        // reserved
        reader.ReadUInt16();

        // reserved
        reader.ReadUInt16();

        // One 32-bit word holds both codes: 0x00020145 gives rating code 0x0145 and extended
        // rating code 0x0002.
        var ratingCode = reader.ReadUInt32();

        this.RatingCode = (ushort)(ratingCode & 0x0000FFFF);
        this.ExtendedRatingCode = (ushort)((ratingCode & 0xFFFF0000) >> 16);

        // reserved
        reader.ReadUInt32();

        // reserved
        reader.ReadUInt32();

        this.MaxDcBusVoltage = reader.ReadUInt16();
        this.MaxDcBusRipple = reader.ReadUInt16();
    }

    /// <summary>
    /// Lists the schemes the constructor accepts; only Scheme0 has a decoder.
    /// </summary>
    private enum SupportedSchemes : uint
    {
        Scheme0 = 0x0,
    }
}
