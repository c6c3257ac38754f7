/*
 * Wraps 24-byte 2E payloads in a reader and decodes them into three shapes: the PLC register
 * block, and the upper and lower parts of a user parameter's description. The receive class
 * chooses the shape from its index bytes.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;

internal class Gen2Cmd2EData
{
    protected readonly AsciiReader Reader;

    protected Gen2Cmd2EData(byte[] dataBytes)
    {
        Reader = new AsciiReader(dataBytes);
    }
}

internal class Gen2Cmd2EDataReadPlcRegisters : Gen2Cmd2EData
{
    public Gen2Cmd2EDataReadPlcRegisters(byte[] dataBytes) : base(dataBytes)
    {
        PlcUserParameterRegister = (ushort)Reader.ReadUInt16();
        PlcLockCondition = Reader.ReadByte();
        PlcUpdateCounter = Reader.ReadByte();
        OledLanguageIndex = (ushort)Reader.ReadUInt16();
        OledVersion = (ushort)Reader.ReadUInt16();
        PlcLanguageIndex = (ushort)Reader.ReadUInt16();
        PlcUserId = (ushort)Reader.ReadUInt16();
    }

    private ushort PlcUserParameterRegister { get; }
    /// <summary>
    /// The top four bits hold the parameter count, from 0 to 15. For example, 0x3005 gives 3.
    /// </summary>
    public int NumberOfParameters => PlcUserParameterRegister >> 12;

    /// <summary>
    /// Bit i of the same register says whether parameter i is signed. For 0x3005 the result is
    /// [true, false, true].
    /// </summary>
    public bool[] IsSignedBooleans
    {
        get
        {
            var booleans = new bool[NumberOfParameters];
            for (var index = 0; index < NumberOfParameters; index++)
            {
                var userBitField = PlcUserParameterRegister >> index;
                booleans[index] = (userBitField & 1) != 0;
            }

            return booleans;
        }
    }

    public byte PlcLockCondition { get; }
    public byte PlcUpdateCounter { get; }

    public ushort OledLanguageIndex { get; }
    public ushort OledVersion { get; }
    public ushort PlcLanguageIndex { get; }
    public ushort PlcUserId { get; }
}

internal class Gen2Cmd2EDataReadPlcUserParameterInfoUpper : Gen2Cmd2EData
{
    public Gen2Cmd2EDataReadPlcUserParameterInfoUpper(byte[] dataBytes) : base(dataBytes)
    {
        ParameterLimit = Reader.ReadUInt16();
        UnitAndDecimal = Reader.ReadUInt16();
        // The description is split across two messages. This part holds the first 16 raw bytes,
        // and the lower part holds 24 more.
        UpperDescription = Reader.ReadBytes(16);
    }

    public int ParameterLimit { get; }
    private int UnitAndDecimal { get; }
    /// <summary>
    /// The high byte is the unit and the low byte is the number of decimals. For example, 0x0302
    /// gives unit 3 with 2 decimals.
    /// </summary>
    public int Unit => UnitAndDecimal >> 8;
    public int Decimal => UnitAndDecimal & 0xFF;
    public byte[] UpperDescription { get; }
}

internal class Gen2Cmd2EDataReadPlcUserParameterInfoLower : Gen2Cmd2EData
{
    public Gen2Cmd2EDataReadPlcUserParameterInfoLower(byte[] dataBytes) : base(dataBytes)
    {
        LowerDescription = Reader.ReadBytes(24);
    }

    public byte[] LowerDescription { get; }
}
