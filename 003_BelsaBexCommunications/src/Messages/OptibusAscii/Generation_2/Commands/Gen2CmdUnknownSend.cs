/*
 * Wraps a caller-supplied ASCII string as a raw Generation 2 message, optionally appends a
 * checksum and a carriage return, and reports sync support from the flag it was given.
 */
using System.Text;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2CmdUnknownSend : OptibusMessageGen2Send
    {
        private readonly bool _msgSupportsSync;

        public Gen2CmdUnknownSend(string gen2Message, bool syncSupported, bool addChecksumAndCr)
        {
            var messageBytes = Encoding.ASCII.GetBytes(gen2Message);
            Writer.Write(messageBytes);
            if (addChecksumAndCr)
            {
                // The checksum covers every byte after the first, for example indices 1 to 4 of a
                // 5-byte string.
                Writer.WriteByte(CalculateChecksum(messageBytes, 1, messageBytes.Length - 1));
                ((BinaryWriter)Writer).Write('\r');
            }

            // Appends the writer output directly instead of calling Build().
            MessageBytes.AddRange(Writer.Serialise());
            _msgSupportsSync = syncSupported;
        }

        public override bool MessageSupportsSyncing()
        {
            return _msgSupportsSync;
        }
    }
}
