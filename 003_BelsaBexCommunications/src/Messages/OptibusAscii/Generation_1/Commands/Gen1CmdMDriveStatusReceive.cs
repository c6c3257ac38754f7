/*
 * Decodes the 'm' drive-status reply into fifteen register values. The base constructor has
 * already consumed the start flag, address and command letter and verified the checksum, so the
 * reads here start at the first data byte. They must follow the wire order exactly: reordering or
 * resizing one read shifts every later field.
 */
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdMDriveStatusReceive : OptibusMessageGen1Receive
{
    /// <inheritdoc />
    public Gen1CmdMDriveStatusReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // 43 is 7 framing characters plus 36 for the 18 data bytes below: twelve single bytes and
        // three 16-bit values, at two characters per byte.
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('m');

        DriveStatus = (int)Reader.ReadByte();
        TripCode = (int)Reader.ReadByte();
        DigitalInputStatusAndRelayOutputStatus = (int)Reader.ReadByte();
        // This is one of three 16-bit reads, along with MotorSpeed and
        // ScaledBiPolarAnalogInputForSummationFunction; each takes four characters of the frame.
        ScaledDisplayValue = (int)Reader.ReadUInt16();
        ScaleEnableFlagRegister = (int)Reader.ReadByte();
        MotorSpeed = (int)Reader.ReadUInt16();
        KeypadTerminalMode = (int)Reader.ReadByte();
        KeypadEnableRegister = (int)Reader.ReadByte();
        IoConfigRegister = (int)Reader.ReadByte();
        DigitalInputSelectValueP201 = (int)Reader.ReadByte();
        SpeedSummationEnableFlagAndMasterSlaveKeypadDisableFlag = (int)Reader.ReadByte();
        ScaledBiPolarAnalogInputForSummationFunction = (int)Reader.ReadUInt16();
        SpeedShiftValueForDisplayCalculation = (int)Reader.ReadByte();
        HzRpmShiftValueForDisplayCalculation = (int)Reader.ReadByte();
        KeyPadRestartMode = (int)Reader.ReadByte();
    }

    public int DriveStatus { get; }

    public int TripCode { get; }

    public int DigitalInputStatusAndRelayOutputStatus { get; }

    public int ScaledDisplayValue { get; }

    public int ScaleEnableFlagRegister { get; }

    public int MotorSpeed { get; }

    public int KeypadTerminalMode { get; }

    public int KeypadEnableRegister { get; }

    public int IoConfigRegister { get; }

    public int DigitalInputSelectValueP201 { get; }

    public int SpeedSummationEnableFlagAndMasterSlaveKeypadDisableFlag { get; }

    public int ScaledBiPolarAnalogInputForSummationFunction { get; }

    public int SpeedShiftValueForDisplayCalculation { get; }

    public int HzRpmShiftValueForDisplayCalculation { get; }

    public int KeyPadRestartMode { get; }

    /// <inheritdoc />
    public override int MessageLength => 43;
}
