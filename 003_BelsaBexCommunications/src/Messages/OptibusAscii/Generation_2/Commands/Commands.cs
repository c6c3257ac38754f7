/*
 * Builds and parses the generation 2 drive command messages, one send and one receive class per
 * command number from 0 to 7, plus a send for command 8. Each send constructor starts from the
 * header that OptibusMessageGen2Send writes, adds its payload through Writer and calls Build last,
 * so the checksum covers every byte written. Simple sends get their Build call from
 * OptibusMessageGen2SimpleSend instead. Each receive relies on the base constructor, which has
 * already read the start flag, address and command number and checked the checksum. It then checks
 * the exact byte count and the command number before reading its fields, in wire order, from the
 * shared Reader.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands;

internal sealed class Gen2Cmd00HandshakeSend : OptibusMessageGen2Send, IPing
{
    /// <summary>
    /// Build must run after both payload writes, because it checksums whatever Writer holds at that
    /// moment and then appends the end flag.
    /// </summary>
    public Gen2Cmd00HandshakeSend(byte address, bool retryOnNoResponse) : base(address, 0)
    {
        RetryOnNoResponse = retryOnNoResponse;

        RandomNumber = (ushort)new Random().Next(0, 0xFFFF); //Generate number between zero and 65535

        Writer.Write(DeviceNumber);
        Writer.Write(RandomNumber);

        Build();
    }

    /// <summary>
    /// This is the host's PlatformID enum value cast to a byte, so every handshake sent from one
    /// process carries the same value.
    /// </summary>
    public static byte DeviceNumber => (byte) Environment.OSVersion.Platform;
    public ushort RandomNumber { get; }
    public bool RetryOnNoResponse { get; }
}

internal sealed class Gen2Cmd00HandshakeReceive : OptibusMessageGen2Receive
{
    private const int OldSize = 16;

    public Gen2Cmd00HandshakeReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // Either the 18-byte current reply or the 16-byte older reply is accepted, and any other
        // byte count throws.
        if (!CheckLength(MessageLength) && !CheckLength(OldSize))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0);

        // Reader is already positioned past the header that the base constructor consumed, so this
        // reads the first payload byte.
        DeviceNumber = Reader.ReadByte();

        RandomNumber = Reader.ReadUInt16();

        //Gen 2 Version 4.0 onwards has a 2 Byte Drive ID 
        var is2ByteDriveId = MessageBytes.Count == MessageLength;

        // An 18-byte reply carries a two-byte ID. A 16-byte reply carries one byte, which is
        // shifted into the high byte, so 0x12 becomes 0x1200 and both forms land in the same
        // range.
        DriveType = is2ByteDriveId ? Reader.ReadUInt16() : (ushort) (Reader.ReadByte() << 8); //Older versions send a 1 Byte Drive ID
    }

    public override int MessageLength => 18;
    public byte DeviceNumber { get; }
    public ushort RandomNumber { get; }
    public ushort DriveType { get; }
}

internal sealed class Gen2Cmd01StartDriveSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd01StartDriveSend(int address) : base(address, 1) { }
}

internal sealed class Gen2Cmd01StartDriveReceive : OptibusMessageGen2SimpleResponse
{
    /// <summary>
    /// A simple response must be exactly 8 bytes and must echo command 1, or the base class throws.
    /// </summary>
    public Gen2Cmd01StartDriveReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 1) { }
}

internal sealed class Gen2Cmd02StopDriveSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd02StopDriveSend(int address) : base(address, 2) { }
}

internal sealed class Gen2Cmd02StopDriveReceive : OptibusMessageGen2SimpleResponse
{
    public Gen2Cmd02StopDriveReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 2) { }
}

internal sealed class Gen2Cmd03ResetDriveSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd03ResetDriveSend(int address) : base(address, 3) { }
}

internal sealed class Gen2Cmd03ResetDriveReceive : OptibusMessageGen2SimpleResponse
{
    public Gen2Cmd03ResetDriveReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 3) { }
}

internal sealed class Gen2Cmd04DefaultDriveSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd04DefaultDriveSend(int address) : base(address, 4) { }
}

internal sealed class Gen2Cmd04DefaultDriveReceive : OptibusMessageGen2SimpleResponse
{
    public Gen2Cmd04DefaultDriveReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 4) { }
}

internal sealed class Gen2Cmd05DriveStatusSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd05DriveStatusSend(int address) : base(address, 5) { }
}

internal sealed class Gen2Cmd05DriveStatusReceive : OptibusMessageGen2Receive
{
    public Gen2Cmd05DriveStatusReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(5);

        // The payload is two single bytes, giving a 12-byte reply.
        DriveStatus = Reader.ReadByte();
        TripCode = Reader.ReadByte();
    }

    public override int MessageLength => 12;
    public int DriveStatus { get; }
    public int TripCode { get; }
}

internal sealed class Gen2Cmd06DisplayInformationSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd06DisplayInformationSend(int address) : base(address, 6) { }
}

internal sealed class Gen2Cmd06DisplayInformationReceive : OptibusMessageGen2Receive
{
    public Gen2Cmd06DisplayInformationReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(6);

        MotorSpeed = Reader.ReadUInt16();
        SpeedRangeScaling = Reader.ReadByte();
        MotorPolePairs = Reader.ReadByte();
        // Current is sent in tenths and power in hundredths, so raw 125 gives 12.5 and raw 250
        // gives 2.50.
        MotorCurrent = Reader.ReadUInt16() / (decimal) 10;
        RealTimePower = Reader.ReadUInt16() / (decimal) 100;
        PowerUnit = Reader.ReadByte();
        // The byte is read as signed, so the temperature can be negative.
        DriveTemperature = Reader.ReadSByte();
        DigitalInputStatusAndRelayOutputStatus = Reader.ReadByte();
    }

    public override int MessageLength => 30;
    public int MotorSpeed { get; }
    public int SpeedRangeScaling { get; }
    public int MotorPolePairs { get; }
    public decimal MotorCurrent { get; }
    public decimal RealTimePower { get; }
    public int PowerUnit { get; }
    public int DriveTemperature { get; }
    public int DigitalInputStatusAndRelayOutputStatus { get; }
}

internal sealed class Gen2Cmd07ReadParameterValueSend : OptibusMessageGen2Send
{
    /// <summary>
    /// The three index bytes select the parameter, and the same three are echoed back in the reply.
    /// </summary>
    public Gen2Cmd07ReadParameterValueSend(int address, int index1, int index2, int index3) : base(address, 7)
    {
        Writer.WriteByte(index1);
        Writer.WriteByte(index2);
        Writer.WriteByte(index3);

        Build();
    }
}

internal sealed class Gen2Cmd07ReadParameterValueReceive : OptibusMessageGen2Receive
{
    public Gen2Cmd07ReadParameterValueReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(7);

        Index1 = Reader.ReadByte();
        Index2 = Reader.ReadByte();
        Index3 = Reader.ReadByte();
        CurrentValue = Reader.ReadUInt16();
        MaxValue = Reader.ReadUInt16();

        var rawMinValue = Reader.ReadUInt16();

        // A minimum above the maximum is treated as a signed 16-bit value, so raw 0xFFF6 (65526)
        // with MaxValue 100 becomes -10. Otherwise it is kept unsigned. CurrentValue and MaxValue
        // are never reinterpreted this way.
        if (rawMinValue > MaxValue)
        {
            MinValue = (short)rawMinValue;
        }
        else
        {
            MinValue = rawMinValue;
        }
        var rawBoundary = Reader.ReadByte();
        // The high nibble gives Boundary and the low nibble gives DecimalPlaces, so 0x32 yields 3
        // and 2.
        Boundary = rawBoundary >> 4;
        DecimalPlaces = rawBoundary & 0x0F;
        DisplaySymbol = Reader.ReadByte();
    }

    public override int MessageLength => 30;
    public int Index1 { get; }
    public int Index2 { get; }
    public int Index3 { get; }
    public int CurrentValue { get; }
    public int MaxValue { get; }
    public int MinValue { get; }
    public int Boundary { get; }
    public int DecimalPlaces { get; }
    public int DisplaySymbol { get; }
}

internal sealed class Gen2Cmd08WriteParameterValueSend : OptibusMessageGen2Send
{
    public Gen2Cmd08WriteParameterValueSend(int address, int index1, int index2, int index3, int parameterValue)
        : base(address, 8)
    {
        Writer.WriteByte(index1);
        Writer.WriteByte(index2);
        Writer.WriteByte(index3);
        // Only the low 16 bits are sent, so -10 goes out as 65526, the same form in which the read
        // reply reports signed minimums.
        Writer.Write((ushort)parameterValue);

        Build();
    }
}
