/*
 * Parses a generation-1 display reply into drive readings. The base class takes the bytes, then
 * the length is checked against 25 and the command number against 113. Three 16-bit values, a
 * signed temperature byte and two status bytes are then read in order.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdQDisplayValue2Receive : OptibusMessageGen1Receive
    {
        public Gen1CmdQDisplayValue2Receive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(113);

            MotorSpeed = Reader.ReadUInt16();
            Reserved = Reader.ReadUInt16();
            MaxSpeedLimit = Reader.ReadUInt16();
            // The temperature is read as a signed byte, so raw 0xF6 gives -10 and not 246.
            DriveTemperature = Reader.ReadSByte();
            // Input and relay status share one byte and are kept as one undivided value.
            DigitalInputStatusAndRelayOutputStatus = Reader.ReadByte();
            OperationMode = Reader.ReadByte();
        }

        public int MotorSpeed { get; }
        public int Reserved { get; }
        public int MaxSpeedLimit { get; }
        public int DriveTemperature { get; }
        public int DigitalInputStatusAndRelayOutputStatus { get; }
        public int OperationMode { get; }

        public override int MessageLength => 25;
    }
}
