/*
 * Defines three request/reply pairs, for commands E0, E1 and E2. Each request writes a single
 * index byte, is always addressed to 255 and is framed with the Optistick start flag. Each reply
 * hands all of its parsing to the bulk-receive base class, together with the command number it
 * expects.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdE0ReadE3Group0Send : OptibusMessageGen2Send
{
    /// <summary>
    /// The index picks which block of the group to read. The caller chooses it, and the reply is
    /// decoded by the matching bulk receive class.
    /// </summary>
    public Gen2CmdE0ReadE3Group0Send(int index) : base(255, 0xE0)
    {
        Writer.WriteByte(index);

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdE0ReadE3Group0Receive : OptibusMessageGen2BulkReceive
{
    /// <summary>
    /// Length and command checks happen only in the bulk base class, which is given 0xE0 here.
    /// </summary>
    public Gen2CmdE0ReadE3Group0Receive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 0xE0)
    {
    }
}

internal sealed class Gen2CmdE1ReadP2Group0Send : OptibusMessageGen2Send
{
    public Gen2CmdE1ReadP2Group0Send(int index) : base(255, 0xE1)
    {
        Writer.WriteByte(index);

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdE1ReadP2Group0Receive : OptibusMessageGen2BulkReceive
{
    public Gen2CmdE1ReadP2Group0Receive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 0xE1)
    {
    }
}

internal sealed class Gen2CmdE2ReadEcoGroup0Send : OptibusMessageGen2Send
{
    public Gen2CmdE2ReadEcoGroup0Send(int index) : base(255, 0xE2)
    {
        Writer.WriteByte(index);

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdE2ReadEcoGroup0Receive : OptibusMessageGen2BulkReceive
{
    public Gen2CmdE2ReadEcoGroup0Receive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 0xE2)
    {
    }
}
