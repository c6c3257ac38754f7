/*
 * Parses the reply to command 0xF3 entirely through the bulk-receive base, which is given the
 * command number.
 */
using System.Collections.Generic;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF3P2ParametersReadReceive : OptibusMessageGen2BulkReceive
    {
        public Gen2CmdF3P2ParametersReadReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 0xF3)
        {
            // Intentionally Left Blank
        }
    }
}
