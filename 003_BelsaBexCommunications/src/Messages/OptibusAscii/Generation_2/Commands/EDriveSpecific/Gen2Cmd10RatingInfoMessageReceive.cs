/*
 * Parses the reply to command 0x10 once its 32-byte length and command number are confirmed. It
 * then reads six 16-bit fields in a fixed order. The power rating and both firmware versions are
 * divided by 100, so a raw 123 becomes 1.23.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal sealed class Gen2Cmd10RatingInfoMessageReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 32;

        public Gen2Cmd10RatingInfoMessageReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if(!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0x10);

            DriveSizeAndRating = Reader.ReadUInt16();
            PowerRating = Reader.ReadUInt16() / 100m;
            IoFirmwareVersion = Reader.ReadUInt16() / 100m;
            IoFirmwareCheckSum = Reader.ReadUInt16();
            PowerFirmwareVersion = Reader.ReadUInt16() / 100m;
            PowerFirmwareCheckSum = Reader.ReadUInt16();
        }

        public int DriveSizeAndRating { get; }
        public decimal PowerRating { get; }
        /// <summary>
        /// PowerUnit is bit 4 of DriveSizeAndRating: a raw 0x0013 masked with 0x10 gives 0x10,
        /// which shifted right by 4 gives 1.
        /// </summary>
        public int PowerUnit => (DriveSizeAndRating & 0b0000000000010000) >> 4;
        public decimal IoFirmwareVersion { get; }
        public int IoFirmwareCheckSum { get; }
        public decimal PowerFirmwareVersion { get; }
        public int PowerFirmwareCheckSum { get; }
    }
}
