/*
 * Parses the reply to P-drive command 46 (0x2E), which carries two index bytes and a 24-byte
 * payload. Data chooses the payload decoder from the indexes.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific;

internal sealed class Gen2Cmd2EUserParameterInformationReadingReceive : OptibusMessageGen2Receive
{
    public Gen2Cmd2EUserParameterInformationReadingReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(46);

        Index1 = Reader.ReadByte();
        Index2 = Reader.ReadByte();
    }

    public override int MessageLength => 36;

    public int Index1 { get; }
    public int Index2 { get; }

    public Gen2Cmd2EData? Data
    {
        get
        {
            // The 24 bytes at offset 9 follow the two index bytes. A new decoder is built on each
            // access.
            List<byte> dataBytes = MessageBytes.GetRange(9, 24);

            // Index1 of 0 always selects the register block, whatever Index2 holds.
            if (Index1 == 0)
            {
                return new Gen2Cmd2EDataReadPlcRegisters(dataBytes.ToArray());
            }
            // For a nonzero Index1, Index2 of 0 picks the upper description and 1 picks the lower.
            // Any other value gives null.
            if (Index1 > 0 && Index2 == 0)
            {
                return new Gen2Cmd2EDataReadPlcUserParameterInfoUpper(dataBytes.ToArray());
            }
            if (Index1 > 0 && Index2 == 1)
            {
                return new Gen2Cmd2EDataReadPlcUserParameterInfoLower(dataBytes.ToArray());
            }

            return null;
        }
    }
}
