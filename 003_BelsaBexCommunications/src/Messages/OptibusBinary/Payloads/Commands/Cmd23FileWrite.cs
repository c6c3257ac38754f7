/*
 * Writes a block of bytes to an open file handle. The request is the handle, a 16-bit length and
 * the data. Empty or null data and blocks over 65535 bytes are rejected before anything is
 * written. The reply is one status byte.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd23FileWriteSend : PayloadSend
    {
        public Cmd23FileWriteSend(ushort fileHandle, byte[] dataBytes) : base(CommandId.FileWrite) 
        {
            // check if dataBytes is null or empty
            if(dataBytes == null || dataBytes.Length < 1)
            {
                throw new ArgumentException("Must have data to write");
            }
            // The limit follows from the 16-bit length field below. A 70000-byte block would not
            // fit in a ushort, so it is refused here.
            if(dataBytes.Length > UInt16.MaxValue)
            {
                throw new ArgumentException("Data length too large");
            }

            Writer.Write(fileHandle);
            Writer.Write((ushort)dataBytes.Length);
            Writer.Write(dataBytes);
        }
    }

    internal class Cmd23FileWriteReceive : PayloadReceive
    {
        public FileStatus Status { get; }

        public Cmd23FileWriteReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            Status = Reader.ReadEnumByte<FileStatus>();
        }
    }
}
