/*
 * Messages for the Power programming channel. Sends use the power base constructor, which writes
 * 'S', a record type character, a byte count and an address, and sets EndFlag to 'T'. Its Build
 * checksums from offset 2. Payloads are appended before Build. The boot ID reply is read in a
 * fixed order, with an optional trailing block when the reply is longer. Device ID write and file
 * replies are only length-checked, and their checksum check is skipped through
 * IResponseWithSendersChecksum.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;

internal sealed class Gen2BootIdRecordPowerSend : OptibusMessageGen2Send
{
    /// <summary>
    /// Record '1' with byte count 5. The address slot carries 1 or 0 as the request for extended
    /// data.
    /// </summary>
    public Gen2BootIdRecordPowerSend(bool askForExtraInfo = false) : base('1', 5, askForExtraInfo ? (byte) 1 : (byte) 0)
    {
        Build();
    }
}

internal sealed class Gen2BootIdRecordPowerReceive : OptibusMessageGen2Receive
{
    public Gen2BootIdRecordPowerReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // A 79-byte reply adds four trailing fields, while a 63-byte reply leaves them at 0. Any
        // other length throws.
        var hasExtraInfo = CheckLength(E3MessageLength);

        if (!CheckLength(MessageLength) && !hasExtraInfo)
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        // No command number check is made here, and Reader starts after the power header that the
        // base constructor read.
        DriveRatingInfo = Reader.ReadUInt16();
        DriveType = Reader.ReadUInt16();
        // Rating and versions are sent in hundredths, so raw 750 gives 7.50.
        PowerRating = Reader.ReadUInt16() / (decimal) 100;
        FirmwareVersion = Reader.ReadUInt16() / (decimal) 100;
        FirmwareRevision = Reader.ReadUInt16();

        // This uses the same serial scheme as the IO boot record: two, four and two digits joined.
        var mainSerialOne = Reader.ReadUInt16() % 100;
        var mainSerialTwo = Reader.ReadUInt16();
        var mainSerialThree = Reader.ReadUInt16() % 100;
        MainSerial = ulong.Parse($"{mainSerialOne:D2}{mainSerialTwo:D4}{mainSerialThree:D2}");

        var subSerial = Reader.ReadUInt16();
        SubSerial = int.Parse($"{subSerial:D3}");
        FirmwareChecksum = Reader.ReadUInt16();

        ProcessorId = Reader.ReadUInt16();

        BootLoaderVersion = Reader.ReadUInt16() / (decimal) 100;

        if (hasExtraInfo)
        {
            PcbHardwareId = Reader.ReadUInt16();
            Reserved1 = Reader.ReadUInt16();
            Reserved2 = Reader.ReadUInt16();
            Reserved3 = Reader.ReadUInt16();
        }
    }

    public int DriveRatingInfo { get; }
    public int DriveType { get; }
    public decimal PowerRating { get; }
    public decimal FirmwareVersion { get; }
    public int FirmwareRevision { get; }

    public ulong SerialNumber =>
        ulong.Parse($"{MainSerial:D8}{SubSerial:D3}");

    public ulong MainSerial { get; }
    public int SubSerial { get; }
    public int FirmwareChecksum { get; }
    public int ProcessorId { get; }
    public decimal BootLoaderVersion { get; }
    public int PcbHardwareId { get; }
    public int Reserved1 { get; }
    public int Reserved2 { get; }
    public int Reserved3 { get; }

    public override int MessageLength => 63;

    private int E3MessageLength => 79;
}

internal sealed class Gen2DeviceIdWriteSend : OptibusMessageGen2Send
{
    /// <summary>
    /// Record '5' with byte count 7, followed by the 16-bit value.
    /// </summary>
    public Gen2DeviceIdWriteSend(int address, int value) : base('5', 7, address)
    {
        Writer.WriteUInt16(value);
        Build();
    }
}

internal sealed class Gen2DeviceIdWriteReceive : OptibusMessageGen2Receive,
    Interfaces.IResponseWithSendersChecksum
{
    public Gen2DeviceIdWriteReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }
    }

    public override int MessageLength => 13;
}

internal sealed class Gen2EndOfFlashCommandPowerSend : OptibusMessageGen2Send
{
    public Gen2EndOfFlashCommandPowerSend(ulong serialNumber, int driveRatingCode) : base('7',
        GetByteCount(serialNumber, driveRatingCode), 0)
    {
        // The payload and byte count move together. Neither value gives no payload and count 5, a
        // serial only gives 13, and a serial plus rating code gives 15. When only the rating code
        // is set, the serial section is still sent, built from zeros.
        if (serialNumber > 0 || driveRatingCode > 0)
        {
            var serialNumberBytes = GetSerialNumberBytes(serialNumber);
            Writer.Write(serialNumberBytes);

            if (driveRatingCode > 0)
            {
                Writer.WriteUInt16(driveRatingCode);
            }
        }

        Build();
    }

    /// <summary>
    /// Because the serial is unsigned, "&lt;= 0" matches only zero.
    /// </summary>
    private static byte GetByteCount(ulong serialNumber, int driveRatingCode)
    {
        return serialNumber switch
        {
            <= 0 when driveRatingCode <= 0 => 5,
            _ when driveRatingCode > 0 => 15,
            _ => 13
        };
    }

    private byte[] GetSerialNumberBytes(ulong serialNumber)
    {
        var asString = serialNumber.ToString();

        // A serial of 12 digits or more is padded to 14 characters and split into sections of 5,
        // 4, 2 and 3. A shorter one is padded to 11 and split into 2, 4, 2 and 3.
        var is12Digits = serialNumber > 99999999999;

        var fullLength = is12Digits ? 14 : 11;

        asString = asString.PadLeft(fullLength, '0');

        var index = 0; //Starting index for substrings

        var sectionLength = is12Digits ? 5 : 2; //Section length is different for 11 or 12 digit serial numbers

        // Each section becomes four hex digits. For example, 12345678901 splits into 12, 3456, 78
        // and 901 and is sent as the ASCII text "000C0D80004E0385".
        var dataToSend = Convert.ToInt16(asString.Substring(index, sectionLength)).ToString("X04");

        index += sectionLength;

        dataToSend += Convert.ToInt16(asString.Substring(index, 4)).ToString("X04");
        index += 4;

        dataToSend += Convert.ToInt16(asString.Substring(index, 2)).ToString("X04");
        index += 2;

        dataToSend += Convert.ToInt16(asString.Substring(index, 3)).ToString("X04");

        return System.Text.Encoding.ASCII.GetBytes(dataToSend);
    }
}

internal sealed class Gen2PowerFileMessagesSend : OptibusMessageGen2Send
{
    public Gen2PowerFileMessagesSend(string fileCommand)
    {
        // The line is passed through without Build, so EndFlag is set here directly.
        EndFlag = Convert.ToByte('T');

        MessageBytes = [];

        MessageBytes.AddRange(System.Text.Encoding.ASCII.GetBytes(fileCommand));

        // ExpectedResponse takes the first 2 characters, 8 characters starting at index 4 and the
        // last 3, making 13, the same as the reply length.
        ExpectedResponse = fileCommand[..2]; //ST - GT 

        ExpectedResponse += fileCommand.Substring(4, 8); //AddressId

        ExpectedResponse += fileCommand[^3..]; //AF - 28
    }

    public string ExpectedResponse { get; }
}

internal sealed class
    Gen2PowerFileMessagesReceive : OptibusMessageGen2Receive, Interfaces.IResponseWithSendersChecksum
{
    private const int Length = 13;

    public Gen2PowerFileMessagesReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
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
