/*
 * Parses the reply to command 0xF9 entirely through the bulk-receive base, which is given the
 * command number.
 */
using System.Collections.Generic;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF9EcoParametersReadReceive : OptibusMessageGen2BulkReceive
    {
        public Gen2CmdF9EcoParametersReadReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 0xF9)
        {
            // Intentionally Left Blank
        }
    }
}
