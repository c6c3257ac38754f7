/*
 * Builds the generation-1 read-parameter request with command 'Y'. It writes two digit characters,
 * then calls Build.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdYReadParameterValueSend : OptibusMessageGen1Send
    {
        /// <summary>
        /// The second digit is parameterIndex plus subParameterIndex, so parameter 2 with
        /// sub-parameter 1 sends '3'. A sum above 9 is not a digit character.
        /// </summary>
        public Gen1CmdYReadParameterValueSend(int address, int groupIndex, int parameterIndex,
            int subParameterIndex) : base(address, 'Y')
        {
            ((BinaryWriter) Writer).Write((char) (groupIndex + 48));
            ((BinaryWriter) Writer).Write((char) (parameterIndex + subParameterIndex + 48));
            Build();
        }
    }
}
