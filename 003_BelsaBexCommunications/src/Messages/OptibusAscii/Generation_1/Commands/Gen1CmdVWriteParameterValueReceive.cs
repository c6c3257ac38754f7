/*
 * Parses the generation-1 write-parameter reply. It checks a length of 9 and command number 118,
 * then reads the group and parameter indices as ASCII digit characters.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdVWriteParameterValueReceive : OptibusMessageGen1Receive
    {
        public Gen1CmdVWriteParameterValueReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            // Check command is correct
            CheckCommandNumber(118);

            // Extract the Group Index
            GroupIndex = Reader.ReadChar() - 48;

            // Extract the Parameter Index
            ParameterIndex = Reader.ReadChar() - 48;
        }

        /// <summary>
        /// Each index is its character code minus 48, so '3' gives 3. A character outside '0' to
        /// '9' gives a value outside 0 to 9.
        /// </summary>
        public int GroupIndex { get; }
        public int ParameterIndex { get; }

        public override int MessageLength => 9;
    }
}
