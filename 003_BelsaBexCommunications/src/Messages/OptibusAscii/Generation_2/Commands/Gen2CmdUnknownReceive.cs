/*
 * Holds any Generation 2 frame with no length or command checks of its own; its expected length is
 * just the number of bytes received.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal class Gen2CmdUnknownReceive(IReadOnlyCollection<byte> messageBytes) : OptibusMessageGen2Receive(messageBytes)
    {
        public override int MessageLength => MessageBytes.Count;
    }
}
