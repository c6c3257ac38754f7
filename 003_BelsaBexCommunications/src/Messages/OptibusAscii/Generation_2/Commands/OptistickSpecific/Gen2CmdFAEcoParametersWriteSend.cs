/*
 * Builds the command 0xFA request to address 255: an index byte, then eight parameter values
 * written as 16-bit words, framed by Build with the Optistick start flag.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdFAEcoParametersWriteSend : OptibusMessageGen2Send
    {
        public Gen2CmdFAEcoParametersWriteSend(int index, int[] parameterValues) : base(255, 0xFA)
        {
            // Any count other than eight throws ArgumentException before anything is written.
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
