/*
 * Reads one boolean from a protocol-info reply saying whether the queried command is supported.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.DataClasses
{
    internal class CommandSupport : IProtocolInfo
    {
        public bool IsCommandSupported { get; }
        public CommandSupport(BigEndianBinaryReader br)
        {
            IsCommandSupported = br.ReadBoolean();
        }
    }
}
