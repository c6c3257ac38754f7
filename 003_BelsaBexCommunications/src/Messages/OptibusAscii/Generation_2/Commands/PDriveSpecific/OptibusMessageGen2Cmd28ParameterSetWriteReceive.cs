/*
 * Reply to command 40, parsed by the parameter-set write base with command number 40.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class OptibusMessageGen2Cmd28ParameterSetWriteReceive(IReadOnlyCollection<byte> messageBytes) : OptibusMessageGen2ParametersetWriteReceive(messageBytes, 40)
    {
    }
}
