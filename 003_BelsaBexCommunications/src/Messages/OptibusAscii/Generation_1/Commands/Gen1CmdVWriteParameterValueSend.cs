/*
 * Builds the generation-1 write-parameter request with command 'V'. It writes two index digits and
 * a 16-bit value, then calls Build.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdVWriteParameterValueSend : OptibusMessageGen1Send
    {
        /// <summary>
        /// Indices are sent as ASCII digits, so group 2 is written as '2' (2 + 48). Only 0 to 9 map
        /// to a single digit character.
        /// </summary>
        public Gen1CmdVWriteParameterValueSend(int address, int groupIndex, int parameterIndex,
            int parameterValue) : base(address, 'V')
        {
            ((BinaryWriter) Writer).Write((char) (groupIndex + 48));
            ((BinaryWriter) Writer).Write((char) (parameterIndex + 48));
            Writer.WriteUInt16(parameterValue);
            Build();
        }
    }
}
