/*
 * Base for the E9 data blocks. The byte constructor creates the reader for parsing, while the
 * parameterless constructor leaves Reader null for send-only use.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE9Data
    {
        protected readonly AsciiReader Reader;
        protected readonly AsciiWriter Writer = new AsciiWriter();

        protected Gen2CmdE9Data(byte[] dataBytes)
        {
            Reader = new AsciiReader(dataBytes);
        }

        protected Gen2CmdE9Data()
        {
        }
    }
}
