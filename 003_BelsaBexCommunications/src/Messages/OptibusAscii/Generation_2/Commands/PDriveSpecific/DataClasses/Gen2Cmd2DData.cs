/*
 * Holds the payload classes for P-drive command 2D. A shared base gives each instance its own
 * writer, plus a reader when it is built from received bytes. Scope control exists only to be
 * serialised, scope status only to be parsed, and channel data and message description can do
 * both. Each parse constructor needs exactly 34 bytes and reads its fields in wire order.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;

/// <summary>
/// Only the byte-array constructor creates Reader. Instances built with the parameterless
/// constructor have no reader and are meant only for Serialise.
/// </summary>
internal abstract class Gen2Cmd2DData
{
    protected readonly AsciiReader Reader;
    protected readonly AsciiWriter Writer = new();

    protected Gen2Cmd2DData(byte[] dataBytes)
    {
        Reader = new AsciiReader(dataBytes);
    }

    protected Gen2Cmd2DData()
    {
    }
}

internal sealed class Gen2Cmd2DScopeControl : Gen2Cmd2DData, IGen2Cmd2DSendData
{
    public Gen2Cmd2DScopeControl()
    {
    }

    public int ScopeCommand { get; set; }
    public int TriggerMode { get; set; }
    public int TriggerSlope { get; set; }
    public int TriggerLevel { get; set; }
    public int TripCode { get; set; }
    public int DigitalInput { get; set; }
    public int SampleTime { get; set; }
    public int PreTrigger { get; set; }
    public int Channel1Index { get; set; }
    public int Channel2Index { get; set; }
    public int Channel3Index { get; set; }
    public int Channel4Index { get; set; }

    /// <summary>
    /// Fields are written in wire order, with trigger level, sample time and pre-trigger as 16-bit
    /// values. Trip code comes right after the trigger level, which is not where the description
    /// class reads it.
    /// </summary>
    public byte[] Serialise()
    {
        Writer.WriteByte(ScopeCommand);
        Writer.WriteByte(TriggerMode);
        Writer.WriteByte(TriggerSlope);
        Writer.WriteUInt16(TriggerLevel);
        Writer.WriteByte(TripCode);
        Writer.WriteByte(DigitalInput);
        Writer.WriteUInt16(SampleTime);
        Writer.WriteUInt16(PreTrigger);
        Writer.WriteByte(Channel1Index);
        Writer.WriteByte(Channel2Index);
        Writer.WriteByte(Channel3Index);
        Writer.WriteByte(Channel4Index);
        return Writer.Serialise();
    }
}

internal class Gen2Cmd2DScopeStatus : Gen2Cmd2DData
{
    public Gen2Cmd2DScopeStatus(byte[] dataBytes) : base(dataBytes)
    {
        // Any length other than 34 throws an ArgumentException before anything is read.
        if (dataBytes.Length != 34)
        {
            throw new ArgumentException(@"Must have 34 bytes", nameof(dataBytes));
        }

        ScopeStatusValue = Reader.ReadByte();
        PolePairs = Reader.ReadByte();
        BaseSpeed = Reader.ReadUInt16();
        Channel1Data = Reader.ReadUInt16();
        Channel2Data = Reader.ReadUInt16();
        Channel3Data = Reader.ReadUInt16();
        Channel4Data = Reader.ReadUInt16();
        // One 16-bit word between the channels and the tag time is read and discarded to keep the
        // position right.
        Reader.ReadUInt16(); // unused
        TagTime = Reader.ReadUInt16();
        Version = Reader.ReadByte();
    }

    /// <summary>
    /// Each bit of this byte is decoded by one of the properties below. For example, 0xC8 sets
    /// IsDataValid, IsPreTriggerReady and IsTriggerDataReady, and clears the rest. Bit value 16 has
    /// no property.
    /// </summary>
    public int ScopeStatusValue { get; }

    /// <summary>
    ///     False: MSb=0<br />
    ///     True: MSb=1
    /// </summary>
    public bool IsDataValid => (ScopeStatusValue & 128) != 0;

    /// <summary>
    ///     False: Second MSb=0<br />
    ///     True: Second MSb=1
    /// </summary>
    public bool IsPreTriggerReady => (ScopeStatusValue & 64) != 0;

    /// <summary>
    ///     False: Third MSb=0<br />
    ///     True: Third MSb=1
    /// </summary>
    public bool IsPreTriggerBufferFull => (ScopeStatusValue & 32) != 0;

    /// <summary>
    ///     False: Fifth MSb=0<br />
    ///     True: Fifth MSb=1
    /// </summary>
    public bool IsTriggerDataReady => (ScopeStatusValue & 8) != 0;

    /// <summary>
    ///     False: Sixth MSb=0<br />
    ///     True: Sixth MSb=1
    /// </summary>
    public bool IsEventDetected => (ScopeStatusValue & 4) != 0;

    /// <summary>
    ///     False: Seventh MSb=0<br />
    ///     True: Seventh MSb=1
    /// </summary>
    public bool IsTriggerStarted => (ScopeStatusValue & 2) != 0;

    /// <summary>
    ///     False: Eighth MSb=0<br />
    ///     True: Eighth MSb=1
    /// </summary>
    public bool IsTriggerRequested => (ScopeStatusValue & 1) != 0;

    public int PolePairs { get; }

    public int BaseSpeed { get; }

    public int Channel1Data { get; }

    public int Channel2Data { get; }

    public int Channel3Data { get; }

    public int Channel4Data { get; }

    public int TagTime { get; }

    public int Version { get; }
}

internal class Gen2Cmd2DChannelData : Gen2Cmd2DData, IGen2Cmd2DSendData
{
    public Gen2Cmd2DChannelData(byte[] dataBytes) : base(dataBytes)
    {
        if (dataBytes.Length != 34)
        {
            throw new ArgumentException(@"Must have 34 bytes", nameof(dataBytes));
        }

        DataIndex = Reader.ReadByte();

        // The eight 16-bit channel samples follow the index byte directly.
        ChannelDataArray = new int[8];
        for (var index = 0; index < 8; index++)
        {
            ChannelDataArray[index] = Reader.ReadUInt16();
        }
    }

    /// <summary>
    /// With this constructor, ChannelDataArray stays null. It is a get-only property set only by
    /// the parsing constructor.
    /// </summary>
    public Gen2Cmd2DChannelData()
    {
    }

    public int DataIndex { get; set; }
    public int[] ChannelDataArray { get; }

    /// <summary>
    /// The request carries DataIndex followed by seven zero-valued words. ChannelDataArray is not
    /// written.
    /// </summary>
    public byte[] Serialise()
    {
        Writer.WriteByte(DataIndex);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        return Writer.Serialise();
    }
}

internal class Gen2Cmd2DMessageDataDescription : Gen2Cmd2DData, IGen2Cmd2DSendData
{
    public Gen2Cmd2DMessageDataDescription(byte[] dataBytes) : base(dataBytes)
    {
        if (dataBytes.Length != 34)
        {
            throw new ArgumentException(@"Must have 34 bytes", nameof(dataBytes));
        }

        // The order follows the control layout, except that the status byte sits where control
        // puts the trip code. The trip code and a reserved byte come after the four channel
        // indexes.
        ScopeCommand = Reader.ReadByte();
        TriggerMode = Reader.ReadByte();
        TriggerSlope = Reader.ReadByte();
        TriggerLevel = Reader.ReadUInt16();
        ScopeStatusValue = Reader.ReadByte();
        DigitalInput = Reader.ReadByte();
        SampleTime = Reader.ReadUInt16();
        PreTrigger = Reader.ReadUInt16();
        Channel1Index = Reader.ReadByte();
        Channel2Index = Reader.ReadByte();
        Channel3Index = Reader.ReadByte();
        Channel4Index = Reader.ReadByte();
        TripCode = Reader.ReadByte();
        Reserved = Reader.ReadByte();
    }

    /// <summary>
    /// Properties built this way keep their default of zero, so every status flag reads false.
    /// </summary>
    public Gen2Cmd2DMessageDataDescription()
    {
    }

    public int ScopeCommand { get; }
    public int TriggerMode { get; }
    public int TriggerSlope { get; }
    public int TriggerLevel { get; }
    public int ScopeStatusValue { get; }

    /// <summary>
    ///     False: MSb=0<br />
    ///     True: MSb=1
    /// </summary>
    public bool IsDataValid => (ScopeStatusValue & 128) != 0;

    /// <summary>
    ///     False: Second MSb=0<br />
    ///     True: Second MSb=1
    /// </summary>
    public bool IsPreTriggerReady => (ScopeStatusValue & 64) != 0;

    /// <summary>
    ///     False: Third MSb=0<br />
    ///     True: Third MSb=1
    /// </summary>
    public bool IsPreTriggerBufferFull => (ScopeStatusValue & 32) != 0;

    /// <summary>
    ///     False: Fifth MSb=0<br />
    ///     True: Fifth MSb=1
    /// </summary>
    public bool IsTriggerDataReady => (ScopeStatusValue & 8) != 0;

    /// <summary>
    ///     False: Sixth MSb=0<br />
    ///     True: Sixth MSb=1
    /// </summary>
    public bool IsEventDetected => (ScopeStatusValue & 4) != 0;

    /// <summary>
    ///     False: Seventh MSb=0<br />
    ///     True: Seventh MSb=1
    /// </summary>
    public bool IsTriggerStarted => (ScopeStatusValue & 2) != 0;

    /// <summary>
    ///     False: Eighth MSb=0<br />
    ///     True: Eighth MSb=1
    /// </summary>
    public bool IsTriggerRequested => (ScopeStatusValue & 1) != 0;

    public int DigitalInput { get; }
    public int SampleTime { get; }
    public int PreTrigger { get; }
    public byte Channel1Index { get; }
    public byte Channel2Index { get; }
    public byte Channel3Index { get; }
    public byte Channel4Index { get; }
    public int TripCode { get; }
    public int Reserved { get; }

    /// <summary>
    /// Serialise writes a zero byte and seven zero words. None of the properties are used.
    /// </summary>
    public byte[] Serialise()
    {
        Writer.WriteByte(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        return Writer.Serialise();
    }
}
