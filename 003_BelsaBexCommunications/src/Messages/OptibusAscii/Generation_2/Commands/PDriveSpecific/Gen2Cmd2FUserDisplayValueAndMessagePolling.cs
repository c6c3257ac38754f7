/*
 * Polls a P-drive at a given address with the bare command 47 and parses the 36-byte reply. The
 * reply holds seven 16-bit words: three packed flag words, the user value, two description or
 * message indexes and a reserved word. The properties below unpack the flag words by masking and
 * shifting.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific;

internal sealed class Gen2Cmd2FUserDisplayValueAndMessagePollingPlcSend : OptibusMessageGen2SimpleSend
{
    public Gen2Cmd2FUserDisplayValueAndMessagePollingPlcSend(int address) : base(address, 47)
    {
    }
}

internal sealed class Gen2Cmd2FUserDisplayValueAndMessagePollingPlcReceive : OptibusMessageGen2Receive
{
    public Gen2Cmd2FUserDisplayValueAndMessagePollingPlcReceive(IReadOnlyCollection<byte> messageBytes) : base(
        messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new BelsaBex.Communications.Exceptions.OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(47);

        // The words are read in this order. Words 1, 3 and 5 are kept private and exposed only
        // through the bit-field properties.
        Word1 = Reader.ReadUInt16();
        UserValueData = Reader.ReadUInt16();
        Word3 = Reader.ReadUInt16();
        UserValueFixedDescriptionIndex = Reader.ReadUInt16();
        Word5 = Reader.ReadUInt16();
        UserFixedMessageIndex = Reader.ReadUInt16();
        Reserved = Reader.ReadUInt16();
    }

    public override int MessageLength => 36;

    /// <summary>
    /// Bit 15 asks for the value display, bit 14 asks for the message display, bit 8 marks a signed
    /// value and the low byte holds the decimals. For example, 0x8102 means value display required,
    /// signed, 2 decimals.
    /// </summary>
    private int Word1 { get; }

    /// <summary>
    ///     False: MSb=0<br />
    ///     True: MSb=1
    /// </summary>
    public bool IsUserValueDisplayRequired => (Word1 & 0x8000) == 0x8000;

    /// <summary>
    ///     False: Second MSb=0<br />
    ///     True: Second MSb=1
    /// </summary>
    public bool IsUserMessageDisplayRequired => (Word1 & 0x4000) == 0x4000;

    /// <summary>
    ///     False: Bit 8=0<br />
    ///     True: Bit 8=1
    /// </summary>
    public bool IsUserValueSigned => (Word1 & 0x0100) == 0x0100;

    public int UserValueDecimalPlace => Word1 & 0x00FF;

    public int UserValueData { get; }

    /// <summary>
    /// Clearing bit 15 marks a defined description. Bits 8 to 14 hold the language index and the
    /// low byte holds the unit. For example, 0x8205 gives no defined description, language 2 and
    /// unit 5.
    /// </summary>
    private int Word3 { get; }

    /// <summary>
    ///     False: MSb=1<br />
    ///     True: MSb=0
    /// </summary>
    public bool IsUserValueDefinedDescription => !((Word3 & 0x8000) == 0x8000);

    /// <summary>
    ///     Bits 0 to 6
    /// </summary>
    public int UserValueLanguageIndex => (Word3 >> 8) & 0x7F;

    public int UserValueUnitIndex => Word3 & 0x00FF;
    public int UserValueFixedDescriptionIndex { get; }
    /// <summary>
    /// Word 5 uses the same layout as word 3, but applies to the user message instead of the value.
    /// </summary>
    private int Word5 { get; }

    /// <summary>
    ///     False: MSb=1<br />
    ///     True: MSb=0
    /// </summary>
    public bool IsUserMessageDefinedDescription => !((Word5 & 0x8000) == 0x8000);

    /// <summary>
    ///     Bits 0 to 6
    /// </summary>
    public int UserMessageLanguageIndex => (Word5 >> 8) & 0x7F;

    public int UserMessageUnitIndex => Word5 & 0x00FF;
    public int UserFixedMessageIndex { get; }
    public int Reserved { get; }
}
