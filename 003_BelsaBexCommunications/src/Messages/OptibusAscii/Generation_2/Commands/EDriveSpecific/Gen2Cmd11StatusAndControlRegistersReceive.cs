/*
 * Parses the reply to command 0x11, or to a command number a subclass passes in, into drive status
 * and control register values. Both constructors go through PopulateMessage. It accepts either the
 * 44-byte form or the older 38-byte form, checks the command number, then reads seven single bytes
 * and four 16-bit words in a fixed order. The two scaling-display registers are read only from a
 * message of exactly 44 bytes; otherwise they keep int.MaxValue. The configuration byte is
 * expanded into flags that also draw on DriveStatus, so DriveStatus must be read before it.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal class Gen2Cmd11StatusAndControlRegistersReceive : OptibusMessageGen2Receive
    {
        /// <summary>
        /// Length of the shorter reply form, which carries no scaling-display registers.
        /// </summary>
        protected const int OldSize = 38;

        public override int MessageLength => 44;

        public int DriveStatus { get; private set; }

        public int TripCode { get; private set; }

        public int DigitalInputStatusRelayOutputStatus { get; private set; }

        public ConfigurationRegisterFlags ConfigurationRegister { get; private set; }

        public int ControlMode { get; private set; }

        public int KeypadRestartFunction { get; private set; }

        public int DigitalInputFunction { get; private set; }

        public int MaxSpeed { get; private set; }

        public int MaxRampSpeed { get; private set; }

        public int DigitalPotValue { get; private set; }

        public int MotorSpeed { get; private set; }

        /// <summary>
        /// Stays int.MaxValue unless the message is exactly MessageLength bytes long, so a 38-byte
        /// reply leaves this value in place.
        /// </summary>
        public int ScalingDisplayControlRegister { get; private set; } = int.MaxValue;

        public int ScalingDisplayValueRegister { get; private set; } = int.MaxValue;

        public Gen2Cmd11StatusAndControlRegistersReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            PopulateMessage(0x11);
        }

        /// <summary>
        /// Lets a subclass reuse the same layout and checks under a different command number.
        /// </summary>
        protected Gen2Cmd11StatusAndControlRegistersReceive(int cmdNumber, IReadOnlyCollection<byte> messageBytes) : 
            base(messageBytes)
        {
            PopulateMessage(cmdNumber);
        }

        private void PopulateMessage(int commandNumber)
        {
            // Throws only when CheckLength fails for both lengths; the exception still reports
            // MessageLength as the expected length.
            if (!CheckLength(MessageLength) && !CheckLength(OldSize))
            {
                throw new OptibusLengthException(MessageLength, MessageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(commandNumber);

            DriveStatus = Reader.ReadByte();
            TripCode = Reader.ReadByte();
            DigitalInputStatusRelayOutputStatus = Reader.ReadByte();
            ConfigurationRegister = GetRegisterValue(Reader.ReadByte());
            ControlMode = Reader.ReadByte();
            KeypadRestartFunction = Reader.ReadByte();
            DigitalInputFunction = Reader.ReadByte();
            MaxSpeed = Reader.ReadUInt16();
            MaxRampSpeed = Reader.ReadUInt16();
            DigitalPotValue = Reader.ReadUInt16();
            MotorSpeed = Reader.ReadUInt16();
            // This is an exact comparison with 44, so a 38-byte reply skips both reads and leaves
            // the scaling registers at their initial values.
            if (MessageBytes.Count == MessageLength)
            {
                ScalingDisplayControlRegister = Reader.ReadByte();
                ScalingDisplayValueRegister = Reader.ReadUInt16();
            }
        }

        /// <summary>
        /// Sets one flag for each set bit of the configuration byte, starting from Undefined, so
        /// 0b00000101 gives InternalCommsLoss | StopRequestSet. A zero byte with DriveStatus bit 2
        /// clear returns Undefined alone.
        /// </summary>
        private ConfigurationRegisterFlags GetRegisterValue(byte configRegValue)
        {
            var registerFlagValue = ConfigurationRegisterFlags.Undefined;
            if ((configRegValue & 0b00000001) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.InternalCommsLoss;
            }

            if ((configRegValue & 0b00000010) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.UnderVoltsTrip;
            }

            if ((configRegValue & 0b00000100) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.StopRequestSet;
            }

            if ((configRegValue & 0b00001000) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.OverLoad;
            }

            if ((configRegValue & 0b00010000) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.MasterControl;
            }

            if ((configRegValue & 0b00100000) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.ReverseFlag;
            }

            if ((configRegValue & 0b01000000) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.KeypadSpeedEnabled;
            }

            if ((configRegValue & 0b10000000) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.KeypadSpeedEnabled;
            }

            // External24V comes from bit 2 of DriveStatus rather than from the configuration byte,
            // which is why DriveStatus is read first.
            if ((DriveStatus & 0b100) != 0)
            {
                registerFlagValue |= ConfigurationRegisterFlags.External24V;
            }

            return registerFlagValue;
        }
    }
}
