/*
 * Writes a ping request as the command byte, a two-byte data length and then the data. Passing any
 * array, even an empty one, sets RetryOnNoResponse, while null writes a length of 0 without retry.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd00PingSend : PayloadSend, IPing
    {
        public Cmd00PingSend(byte[] payloadBytes = null) : base(CommandId.Ping)
        {
            ushort payloadSize = (ushort)(payloadBytes != null ? payloadBytes.Length : 0);

            RetryOnNoResponse = payloadBytes != null;

            Writer.Write(payloadSize);
            if (payloadSize > 0)
            {
                if (payloadBytes != null)
                {
                    Writer.Write(payloadBytes);
                }
            }
        }
        
        public bool RetryOnNoResponse { get; }
    }
}
