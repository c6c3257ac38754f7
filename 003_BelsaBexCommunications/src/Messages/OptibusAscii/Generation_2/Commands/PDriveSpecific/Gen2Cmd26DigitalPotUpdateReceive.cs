/*
 * Reply to command 38, decoded with the status and control register layout under command number
 * 38.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd26DigitalPotUpdateReceive : Gen2Cmd21StatusAndControlRegistersReceive
    {
        public Gen2Cmd26DigitalPotUpdateReceive(IReadOnlyCollection<byte> messageBytes) : base(38, messageBytes)
        {
        }
    }
}
