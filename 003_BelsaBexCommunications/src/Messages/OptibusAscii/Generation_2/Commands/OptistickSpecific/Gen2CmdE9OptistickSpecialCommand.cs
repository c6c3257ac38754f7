/*
 * Builds E9 special-command requests from a subcommand byte and an optional payload. It parses the
 * replies, whose expected length and data layout depend on the subcommand and, for 0x06, on a
 * message version. The receive constructor reads the subcommand and version first, because
 * MessageLength needs them before the length check can run. Data then picks a decoder and slices
 * its payload out of MessageBytes.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdE9OptistickSpecialCommandSend : OptibusMessageGen2Send
{
    /// <summary>
    /// When sendData is null, the request carries only the subcommand byte.
    /// </summary>
    public Gen2CmdE9OptistickSpecialCommandSend(int subCommand, IGen2CmdE9SendData? sendData = null) : base(255, 0xE9)
    {
        Writer.WriteByte(subCommand);

        if (sendData != null)
        {
            // The payload follows the subcommand directly, in the byte order of its own Serialise
            // method.
            Writer.Write(sendData.Serialise());
        }

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdE9OptistickSpecialCommandReceive : OptibusMessageGen2Receive
{
    public Gen2CmdE9OptistickSpecialCommandReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // A message shorter than 10 bytes gets subcommand -1. This falls into the default branch
        // of MessageLength, where the expected length is simply the received count.
        SubCommand = MessageBytes.Count < 10 ? -1 : (int)Reader.ReadByte();
        // The version is read only from messages of at least 12 bytes. Otherwise it is -1, which
        // for subcommand 0x06 also selects the variable-length branch.
        MessageVersion = MessageBytes.Count < 12 ? -1 : (int)Reader.ReadByte();

        // This check must come after the two reads above. Before them, MessageLength would still
        // see a subcommand of 0.
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xE9);
    }

    /// <summary>
    /// Each fixed length is exactly 10 more than the payload that Data slices for the same
    /// subcommand. For example, 0x01 expects 36 bytes and decodes 26.
    /// </summary>
    public override int MessageLength
    {
        get
        {
            int length;
            switch (SubCommand)
            {
                case 0x01:
                    length = 36;
                    break;
                case 0x02:
                    length = 40;
                    break;
                case 0x03:
                    length = 26;
                    break;
                case 0x04:
                    length = 38;
                    break;
                case 0x05:
                    length = 12;
                    break;
                case 0x06:
                    // Only version 1 has a known fixed length of 72. Other versions accept any
                    // length, and Data returns null for them.
                    length = MessageVersion == 1 ? 72 : MessageBytes.Count;
                    break;
                case 0x07:
                    length = 14;
                    break;
                case 0x09:
                    // Subcommand 0x09 has a variable length, so the check always accepts the
                    // received count.
                    length = MessageBytes.Count;
                    break;
                case 0x81:
                    length = 28;
                    break;
                case 0x82:
                    length = 50;
                    break;
                case 0x83:
                    length = 16;
                    break;
                default:
                    length = MessageBytes.Count;
                    break;
            }

            return length;
        }
    }

    private int MessageVersion { get; }
    public int SubCommand { get; }

    /// <summary>
    /// Every payload starts at offset 7 and its length comes from the case. Because that offset and
    /// length depend only on SubCommand, a message that passed the length check in the constructor
    /// always holds the slice.
    /// </summary>
    public Gen2CmdE9Data? Data
    {
        get
        {
            Gen2CmdE9Data? data;
            switch (SubCommand)
            {
                case 0x01:
                    data = new Gen2CmdE901LedAndButtonControl(MessageBytes.GetRange(7, 26).ToArray());
                    break;
                case 0x02:
                    data = new Gen2CmdE902VersionSvnSerialNumbers(MessageBytes.GetRange(7, 30).ToArray());
                    break;
                case 0x03:
                    data = new Gen2CmdE903BootLoaderVersionNumbers(MessageBytes.GetRange(7, 16).ToArray());
                    break;
                case 0x04:
                    data = new Gen2CmdE904MacAddress(MessageBytes.GetRange(7, 28).ToArray());
                    break;
                case 0x05:
                    data = new Gen2CmdE905RemoteUnlock(MessageBytes.GetRange(7, 2).ToArray());
                    break;
                case 0x06:
                    data = MessageVersion == 1
                        ? new Gen2CmdE906ReadEnabledFeatures(MessageBytes.GetRange(7, 62).ToArray())
                        : null;
                    break;
                case 0x07:
                    data = new Gen2CmdE907EraseOptistickData(MessageBytes.GetRange(7, 4).ToArray());
                    break;
                case 0x09:
                    // The payload is the whole message minus 10 bytes, which matches the
                    // variable-length rule in MessageLength.
                    data = new Gen2CmdE909BleChipStatus(MessageBytes.GetRange(7, MessageBytes.Count - 10).ToArray());
                    break;
                case 0x81:
                    data = new Gen2CmdE981SetSerialNumberAndBrandCode(MessageBytes.GetRange(7, 18).ToArray());
                    break;
                case 0x82:
                    data = new Gen2CmdE982SetDefaultOptistickName(MessageBytes.GetRange(7, 40).ToArray());
                    break;
                case 0x83:
                    data = new Gen2CmdE983SpecialFeatures(MessageBytes.GetRange(7, 6).ToArray());
                    break;
                // Subcommands not listed here give no data, even though their replies pass the
                // length check.
                default:
                    data = null;
                    break;
            }

            return data;
        }
    }
}
