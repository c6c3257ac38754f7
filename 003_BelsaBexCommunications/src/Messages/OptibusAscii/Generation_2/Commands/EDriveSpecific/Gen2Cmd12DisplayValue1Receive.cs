/*
 * Parses the 36-byte reply to command 0x12 into motor and drive readings, reading 16-bit words,
 * single bytes and one signed byte in a fixed order. Motor current is divided by 10 and output
 * power by 100.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal sealed class Gen2Cmd12DisplayValue1Receive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 36;

        public decimal MotorCurrent { get; }
        public int MotorSpeed { get; }
        public int MotorPolePairs { get; }
        public int SpeedScalingFactor { get; }
        public int DriveTemperature { get; }
        public int MotorVoltage { get; }
        public int VoltageDisplayFactor { get; }
        public decimal MotorOutputPower { get; }
        public int DcBusVoltage { get; }

        public Gen2Cmd12DisplayValue1Receive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if(!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0x12);

            // A raw 125 gives a MotorCurrent of 12.5.
            MotorCurrent = Reader.ReadUInt16() / 10m;

            MotorSpeed = Reader.ReadUInt16();
            MotorPolePairs = Reader.ReadByte();
            SpeedScalingFactor = Reader.ReadUInt16();

            // Read as a signed byte, so a raw 0xF6 gives -10.
            DriveTemperature = Reader.ReadSByte();
            MotorVoltage = Reader.ReadUInt16();

            // One word feeds two properties: a raw 1234 gives VoltageDisplayFactor 1234 and
            // MotorOutputPower 12.34.
            var dispFactor = Reader.ReadUInt16(); 
            VoltageDisplayFactor = dispFactor;
            MotorOutputPower = dispFactor / 100m;

            DcBusVoltage = Reader.ReadUInt16();
        }
    }
}
