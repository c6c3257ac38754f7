/*
 * Closes a file handle from a file-open reply and sends a 32-bit CRC with it; the reply is a
 * single status byte.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd21FileCloseSend : PayloadSend
    {
        public Cmd21FileCloseSend(ushort fileHandle, uint crc) : base(CommandId.FileClose) 
        { 
            Writer.Write(fileHandle);
            Writer.Write(crc);
        }
    }

    internal class Cmd21FileCloseReceive : PayloadReceive
    {
        public FileStatus Status { get; }

        public Cmd21FileCloseReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            Status = Reader.ReadEnumByte<FileStatus>();
        }
    }
}
