using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

// REMARKS: This message has a different command number to all other Receive implementations
//          This is by intent since the Send with Command 19 is also usable with this class.

/// <inheritdoc />
internal class Gen2Cmd13DisplayValue2Receive : OptibusMessageGen2Receive
{
    /// <inheritdoc />
    public Gen2Cmd13DisplayValue2Receive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // The public constructor checks against command 19 rather than 0x13, so replies to the
        // command-19 send are parsed by this class.
        PopulateMessage(19);
    }

    /// <summary>
    /// Hook method for inheritance.
    /// <remarks>An alternative command number can be set if the command Id is different
    /// requested version of the receive command</remarks>
    /// </summary>
    /// <param name="cmdNumber">The command Number required</param>
    /// <param name="messageBytes">the bytes response.</param>
    protected Gen2Cmd13DisplayValue2Receive(int cmdNumber, IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // Subclasses reuse this 40-byte layout under their own command number.
        PopulateMessage(cmdNumber);
    }

    /// <inheritdoc />
    public override int MessageLength => 40;

    /// <summary>
    /// Motor Current (A)
    /// </summary>
    public decimal MotorCurrent { get; private set; }

    /// <summary>
    /// Motor Speed (Hz) (Or Rpm?)
    /// </summary>
    public int MotorSpeed { get; private set; }

    /// <summary>
    /// Motor Pole Pairs
    /// </summary>
    public int MotorPolePairs { get; private set; }

    /// <summary>
    /// Speed Scaling Factor (0.001 - 100.000) x 10^-3
    /// </summary>
    public int SpeedScalingFactor { get; private set; }

    /// <summary>
    /// Drive Temperature (°C)
    /// </summary>
    public int DriveTemperature { get; private set; }

    /// <summary>
    /// Motor Voltage.  (V)
    /// </summary>
    public int MotorVoltage { get; private set; }

    /// <summary>
    /// Voltage (^-2) Display Factor
    /// </summary>
    public int VoltageDisplayFactor { get; private set; }

    /// <summary>
    /// DC Bus Voltage (V)
    /// </summary>
    public int DcBusVoltage { get; private set; }

    /// <summary>
    /// Access Code Register (Bit Field)
    /// </summary>
    public int AccessCodeRegister { get; private set; }

    /// <summary>
    /// Parameter Lock Status
    /// </summary>
    public int ParameterLock { get; private set; }

    private void PopulateMessage(int commandNumber)
    {
        // Length must match exactly; any other byte count is rejected before fields are read.
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, MessageBytes.Count, SmallestResponseLength());

        // Throws when the reply's command number differs from the one expected.
        CheckCommandNumber(commandNumber);

        // Raw tenths of an ampere: 123 becomes 12.3.
        MotorCurrent = Reader.ReadUInt16() / 10M;
        MotorSpeed = Reader.ReadUInt16();
        MotorPolePairs = Reader.ReadByte();
        SpeedScalingFactor = Reader.ReadUInt16();
        // Signed byte, so values below zero degrees are kept as negatives.
        DriveTemperature = Reader.ReadSByte();
        MotorVoltage = Reader.ReadUInt16();
        VoltageDisplayFactor = Reader.ReadUInt16();
        DcBusVoltage = Reader.ReadUInt16();
        AccessCodeRegister = Reader.ReadByte();
        ParameterLock = Reader.ReadByte();
    }
}
