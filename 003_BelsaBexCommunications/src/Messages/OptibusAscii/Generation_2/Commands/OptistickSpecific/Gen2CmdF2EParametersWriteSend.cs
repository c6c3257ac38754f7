/*
 * Builds the command 0xF2 request to address 255: one index byte, then exactly eight parameter
 * values as 16-bit words, framed by Build with the Optistick start flag.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF2EParametersWriteSend : OptibusMessageGen2Send
    {
        public Gen2CmdF2EParametersWriteSend(int index, int[] parameterValues) : base(255, 0xF2)
        {
            // Any other count throws before anything is written.
            if (parameterValues.Length != 8)
            {
                throw new ArgumentException("Must write 8 parameter values", nameof(parameterValues));
            }

            Writer.WriteByte(index);
            foreach (var parameter in parameterValues)
            {
                Writer.WriteUInt16(parameter);
            }

            Build(StartFlagOptistickSend);
        }
    }
}
