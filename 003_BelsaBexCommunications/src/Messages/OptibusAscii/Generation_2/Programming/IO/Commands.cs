/*
 * Messages for the IO programming channel. Sends either use the IO base constructor, which writes
 * a byte count, a 24-bit address and a command, or pass a file line through unchanged. Each send
 * reports through ExpectedReceiveLength the Length constant of its paired receive, so the caller
 * knows how many bytes to collect. The boot ID reply is parsed field by field in wire order. File
 * and erase replies are only length-checked, and their checksum check is skipped through
 * IResponseWithSendersChecksum.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;

internal sealed class Gen2BootIdRecordIoSend : OptibusMessageGen2Send, IGen2IoMessage
{
    /// <summary>
    /// The arguments are byte count 0, address 0 and command 2, with no payload before Build.
    /// </summary>
    public Gen2BootIdRecordIoSend() : base(0,0,2)
    {
        Build();
    }

    public int ExpectedReceiveLength()
    {
        return Gen2BootIdRecordIoReceive.Length;
    }
}

internal sealed class Gen2BootIdRecordIoReceive : OptibusMessageGen2Receive
{
    public const int Length = 61;

    public Gen2BootIdRecordIoReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        // For IO replies the base constructor has already consumed the start flag, a byte, the
        // 24-bit address and a further byte. No command number check is made here.
        ProcessorInfo = Reader.ReadByte();

        DeviceId = Reader.ReadByte();

        var driveType = Reader.ReadUInt16();

        Reserved1 = Reader.ReadUInt16();

        SoftwareVersion = Reader.ReadUInt16() / (decimal) 100;
        SoftwareRevision = Reader.ReadUInt16();

        // The value is adjusted only when its top nibble is zero. It is shifted left by 8, and for
        // ProcessorInfo 5 with DeviceId 3 it gains 2, except that 0x0A00 gains 2 only when
        // SoftwareVersion is at least 2.00. For example, 0x0014 becomes 0x1400 and then 0x1402.
        if ((driveType & 0xF000) == 0) //Ensures we didn't get an underscore or E0
        {
            driveType <<= 8;
            if (ProcessorInfo == 5 && DeviceId == 3) //HS - Dual Voltage
            {
                if (driveType == 0x0A00)
                {
                    //Looked like 4010 and 2025
                    if (SoftwareVersion >= (decimal) 2.00)
                    {
                        driveType += 0x0002;
                    }
                }
                else
                {
                    driveType += 0x0002;
                }
            }
        }

        DriveType = driveType;

        // The first and third parts are cut to two digits, then the parts are padded to 2, 4 and 2
        // digits and joined. So 123, 456 and 7 become "23", "0456" and "07", giving 23045607.
        var mainSerialOne = Reader.ReadUInt16() % 100;
        var mainSerialTwo = Reader.ReadUInt16();
        var mainSerialThree = Reader.ReadUInt16() % 100;
        
        MainSerial = ulong.Parse($"{mainSerialOne:D2}{mainSerialTwo:D4}{mainSerialThree:D2}");

        var subSerial = Reader.ReadUInt16();
        SubSerial = int.Parse($"{subSerial:D3}");

        Reserved2 = Reader.ReadUInt16();
        Reserved3 = Reader.ReadUInt16();

        BootLoaderVersion = Reader.ReadUInt16() / (decimal) 100;
    }

    public override int MessageLength => Length;

    public int ProcessorInfo { get; }

    /// <summary>
    /// Any byte that the enum does not define maps to Unknown instead of an undefined enum value.
    /// </summary>
    public Gen2ProcessorType ProcessorTypeEnum
    {
        get
        {
            Gen2ProcessorType returnValue = Gen2ProcessorType.Unknown;

            if (Enum.IsDefined(typeof(Gen2ProcessorType), ProcessorInfo))
            {
                returnValue = (Gen2ProcessorType) ProcessorInfo;
            }

            return returnValue; 
        }
    }

    public int DeviceId { get; }

    public Enums.DeviceId DeviceIdEnum
    {
        get
        {
            Enums.DeviceId returnValue = Enums.DeviceId.Unknown;

            if (Enum.IsDefined(typeof(Enums.DeviceId), DeviceId))
            {
                returnValue = (Enums.DeviceId) DeviceId;
            }

            return returnValue; 
        }
    }

    public int DriveType { get; }

    public int Reserved1 { get; }

    public decimal SoftwareVersion { get; }
    public int SoftwareRevision { get; }

    /// <summary>
    /// MainSerial is padded to 8 digits and SubSerial to 3, then joined, so 23045607 and 12 give
    /// 23045607012.
    /// </summary>
    public ulong SerialNumber =>
        ulong.Parse($"{MainSerial:D8}{SubSerial:D3}");

    public ulong MainSerial { get; }
    public int SubSerial { get; }
    public int Reserved2 { get; }
    public int Reserved3 { get; }
    public decimal BootLoaderVersion { get; }
}

internal sealed class Gen2IoFileGen2IoMessagesSend : OptibusMessageGen2Send, IGen2IoMessage
{
    public Gen2IoFileGen2IoMessagesSend(string fileCommand)
    {
        // No Build is called, so the ASCII bytes of the line are sent exactly as given.
        MessageBytes = [];

        MessageBytes.AddRange(System.Text.Encoding.ASCII.GetBytes(fileCommand));

        // The first 11 characters plus the last 2 give 13, the same as the reply Length. A line
        // shorter than 11 characters throws here.
        ExpectedResponse = fileCommand[..11];

        ExpectedResponse += fileCommand.Substring(fileCommand.Length - 2, 2);
    }

    public string ExpectedResponse { get; }

    public int ExpectedReceiveLength()
    {
        return Gen2IoFileMessagesReceive.Length;
    }
}

internal sealed class
    Gen2IoFileMessagesReceive : OptibusMessageGen2Receive, Interfaces.IResponseWithSendersChecksum
{
    public const int Length = 13;

    public Gen2IoFileMessagesReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        // The whole reply is kept as ASCII text so it can be compared with the sender's
        // ExpectedResponse.
        Response = System.Text.Encoding.ASCII.GetString(MessageBytes.ToArray());
    }

    public string Response { get; }

    public override int MessageLength => Length;
}

internal sealed class Gen2MemoryEraseControlSend : OptibusMessageGen2Send , IGen2IoMessage
{
    /// <summary>
    /// The arguments are byte count 2, matching the 16-bit value written next, address 0 and
    /// command 9.
    /// </summary>
    public Gen2MemoryEraseControlSend() : base(2,0,9)
    {
        Writer.WriteUInt16(0x0F);
        Build();
    }

    public int ExpectedReceiveLength()
    {
        return Gen2MemoryEraseControlSendReceive.Length;
    }
}

internal sealed class Gen2MemoryEraseControlSendReceive : OptibusMessageGen2Receive, Interfaces.IResponseWithSendersChecksum
{
    public const int Length = 13;

    public Gen2MemoryEraseControlSendReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }
    }

    public override int MessageLength => Length;
}
