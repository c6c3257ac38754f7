/*
 * Builds the command 0xF4 request to address 255: an index byte, then eight parameter values each
 * written as a 16-bit word, framed by Build.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF4P2ParametersWriteSend : OptibusMessageGen2Send
    {
        public Gen2CmdF4P2ParametersWriteSend(int index, int[] parameterValues) : base(255, 0xF4)
        {
            // Rejects any count other than eight, so the payload is always one byte followed by
            // eight words.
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
