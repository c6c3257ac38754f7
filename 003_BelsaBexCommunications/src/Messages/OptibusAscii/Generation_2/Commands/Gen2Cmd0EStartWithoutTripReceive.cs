/*
 * Reply to command 14; the simple-response base, given command number 14, does the parsing.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0EStartWithoutTripReceive(IReadOnlyCollection<byte> messageBytes) : OptibusMessageGen2SimpleResponse(messageBytes, 14)
    {
    }
}
