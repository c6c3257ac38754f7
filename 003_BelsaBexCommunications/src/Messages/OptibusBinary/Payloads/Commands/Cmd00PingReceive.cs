/*
 * Reads a ping reply: after the command byte come an optional two-byte size and that many data
 * bytes. When only the command byte is present, PayloadSize stays 0 and PayloadBytes stays null.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd00PingReceive : PayloadReceive
    {
        public Cmd00PingReceive(byte[] payloadBytes) : base(payloadBytes)
        {
            if (Reader.BaseStream.Length > 1)
            {
                PayloadSize = Reader.ReadUInt16();
                if (PayloadSize > 0)
                {
                    PayloadBytes = Reader.ReadBytes(PayloadSize);
                }
            }
        }

        public ushort PayloadSize { get; }
        public byte[] PayloadBytes { get; }
    }
}
