/*
 * Decodes the 40-byte status and control register reply of command 33 (0x21) and is also the base
 * for replies that share this layout under other command numbers. Each constructor passes its
 * command number to CheckMessage, which checks the length and the command and then reads eleven
 * fields in wire order. The 16-bit configuration register is not kept raw: GetConfigRegister
 * expands it into ConfigurationRegisterFlags, one flag per bit.
 */
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal class Gen2Cmd21StatusAndControlRegistersReceive : OptibusMessageGen2Receive
    {

        public Gen2Cmd21StatusAndControlRegistersReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            CheckMessage(33);
        }

        /// <summary>
        /// Lets derived replies reuse this layout with their own command number, as the command 36
        /// and command 38 replies do.
        /// </summary>
        protected Gen2Cmd21StatusAndControlRegistersReceive(int cmdNumber, IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            CheckMessage(cmdNumber);
        }

        public override int MessageLength => 40;

        /// <summary>
        /// Setters are private because the values are assigned in CheckMessage, and get-only
        /// properties can only be assigned in a constructor.
        /// </summary>
        public int DriveStatus { get; private set; }
        public int TripCode { get; private set; }
        public int DigitalInputStatusRelayOutputStatus { get; private set; }
        public ConfigurationRegisterFlags ConfigurationRegister { get; private set; }
        public int ControlMode { get; private set; }
        public int PasswordRegister { get; private set; }
        public int MaxSpeed { get; private set; }
        public int BaseFrequency { get; private set; }
        public int DigitalPotValue { get; private set; }
        public int MotorSpeed { get; private set; }
        public int ScalingSourceRegister { get; private set; }

        /// <summary>
        /// MessageLength is virtual, so a derived type that overrides it changes the expected
        /// length checked here.
        /// </summary>
        private void CheckMessage(int commandNumber)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, MessageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(commandNumber);

            DriveStatus = Reader.ReadByte();
            TripCode = Reader.ReadByte();
            DigitalInputStatusRelayOutputStatus = Reader.ReadByte();
            // Reads two bytes as one value and decodes the flags at once, so the raw number is not
            // kept.
            ConfigurationRegister = GetConfigRegister(Reader.ReadUInt16());
            ControlMode = Reader.ReadByte();
            PasswordRegister = Reader.ReadByte();
            // MaxSpeed, BaseFrequency, DigitalPotValue and MotorSpeed are four consecutive 16-bit
            // reads; the scaling register after them is a single byte.
            MaxSpeed = Reader.ReadUInt16();
            BaseFrequency = Reader.ReadUInt16();
            DigitalPotValue = Reader.ReadUInt16();
            MotorSpeed = Reader.ReadUInt16();
            ScalingSourceRegister = Reader.ReadByte();

        }

        /// <summary>
        /// Maps each of the 16 bits to one flag, starting from Undefined and OR-ing in a flag for
        /// each set bit, lowest bit first. Bits are tested independently, so any combination can
        /// appear. For example, 0x0005 has bits 0 and 2 set and adds InternalCommsLoss and
        /// StopRequestSet, while 0x8000 adds only ServiceDue.
        /// </summary>
        private ConfigurationRegisterFlags GetConfigRegister(ushort configRegValue)
        {
            var configRegister = ConfigurationRegisterFlags.Undefined;
            if ((configRegValue & 0x01) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.InternalCommsLoss;
            }
            if ((configRegValue & 0x02) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.UnderVoltsTrip;
            }
            if ((configRegValue & 0x04) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.StopRequestSet;
            }
            if ((configRegValue & 0x08) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.FoldBackActive;
            }
            if ((configRegValue & 0x10) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.HandModeSet;
            }
            if ((configRegValue & 0x20) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.UserDigitalFunction;
            }
            if ((configRegValue & 0x40) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.DigitalPotSettable;
            }
            if ((configRegValue & 0x80) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.External24V;
            }
            if ((configRegValue & 0x100) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.TerminalControlMode;
            }
            if ((configRegValue & 0x200) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.DigitalPotToggleEnabled;
            }
            if ((configRegValue & 0x400) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.TerminalReverseEnabled;
            }
            if ((configRegValue & 0x800) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.KeypadSpeedEnabled;
            }
            if ((configRegValue & 0x1000) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.HomingModeActivated;
            }
            if ((configRegValue & 0x2000) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.FireModeActive;
            }
            if ((configRegValue & 0x4000) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.BypassModeActive;
            }
            if ((configRegValue & 0x8000) != 0)
            {
                configRegister |= ConfigurationRegisterFlags.ServiceDue;
            }
            return configRegister;
        }
    }
}
