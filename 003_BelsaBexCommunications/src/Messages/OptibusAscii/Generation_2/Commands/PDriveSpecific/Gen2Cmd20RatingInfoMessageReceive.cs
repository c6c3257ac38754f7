/*
 * Decodes the 38-byte reply to command 32 (0x20) into rating and firmware fields, read strictly in
 * sequence after the length and command checks.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd20RatingInfoMessageReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd20RatingInfoMessageReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }
            CheckCommandNumber(32);
            DriveSizeAndRating = Reader.ReadUInt16();
            DriveCode = Reader.ReadUInt16();
            // Dividing by decimal 100 gives an exact two-place result, for example raw 123 becomes
            // 1.23; the power firmware version and the power rating are scaled the same way.
            IoFirmwareVersion = Reader.ReadUInt16() / new decimal(100);
            IoFirmwareCheckSum = Reader.ReadUInt16();
            PowerFirmwareVersion = Reader.ReadUInt16() / new decimal(100);
            PowerFirmwareCheckSum = Reader.ReadUInt16();
            // This is the only one-byte field; every other read here is 16-bit.
            PowerUnit = Reader.ReadByte();
            PowerRating = Reader.ReadUInt16() / new decimal(100);

        }

        public override int MessageLength => 38;

        public int DriveSizeAndRating { get; }
        public int DriveCode { get; }
        public decimal IoFirmwareVersion { get; }
        public int IoFirmwareCheckSum { get; }
        public decimal PowerFirmwareVersion { get; }
        public int PowerFirmwareCheckSum { get; }
        public int PowerUnit { get; }
        public decimal PowerRating { get; }
    }
}
