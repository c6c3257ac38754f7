/*
 * Decodes the 40-byte display value reply of command 35 (0x23) and is the base for replies with
 * the same layout, such as command 37; CheckMessage validates the length and command number and
 * then reads ten fields in wire order.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal class Gen2Cmd23DisplayValueReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd23DisplayValueReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            CheckMessage(35);
        }

        protected Gen2Cmd23DisplayValueReceive(int cmdNumber, IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            CheckMessage(cmdNumber);
        }

        public override int MessageLength => 40;

        /// <summary>
        /// Private setters let CheckMessage, which is a method and not a constructor, assign these
        /// values.
        /// </summary>
        public decimal MotorCurrent { get; private set; }
        public int MotorSpeed { get; private set; }
        public int SpeedRangeScaling { get; private set; }
        public int MotorPolePairs { get; private set; }
        public decimal MotorOutputPower { get; private set; }
        public int DcBusVoltage { get; private set; }
        public int DriveTemperature { get; private set; }
        public int ScalingValueDisplayControlRegister { get; private set; }
        public int ScalingValue1 { get; private set; }
        public int ScalingValue2 { get; private set; }

        private void CheckMessage(int commandNumber)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, MessageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(commandNumber);

            // The raw value is in tenths, so 57 becomes 5.7; the output power below is in
            // hundredths, so 250 becomes 2.50.
            MotorCurrent = Reader.ReadUInt16() / new decimal(10);
            MotorSpeed = Reader.ReadUInt16();
            SpeedRangeScaling = Reader.ReadByte();
            MotorPolePairs = Reader.ReadByte();
            MotorOutputPower = Reader.ReadUInt16() / new decimal(100);
            DcBusVoltage = Reader.ReadUInt16();
            // Read as a signed byte, the only signed field here, so the value can be negative.
            DriveTemperature = Reader.ReadSByte();
            ScalingValueDisplayControlRegister = Reader.ReadByte();
            ScalingValue1 = Reader.ReadUInt16();
            ScalingValue2 = Reader.ReadUInt16();
        }
    }
}
