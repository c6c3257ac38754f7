/*
 * Reads up to numBytesToRead bytes from an open file handle. The reply always starts with a
 * status. Data is present only for statuses that compare at or below OkEof, and it is read as a
 * 16-bit length followed by that many bytes.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd22FileReadSend : PayloadSend
    {
        public Cmd22FileReadSend(ushort fileHandle, ushort numBytesToRead) : base(CommandId.FileRead) 
        { 
            Writer.Write(fileHandle);
            Writer.Write(numBytesToRead);
        }
    }

    internal class Cmd22FileReadReceive : PayloadReceive
    {
        public FileStatus Status { get; }
        public byte[]? Data { get; }

        public Cmd22FileReadReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            Status = Reader.ReadEnumByte<FileStatus>();

            // Can have Operation_Ok or EndOfFile status, but still contain data
            if (Status <= FileStatus.OkEof) 
            {
                var dataLength = Reader.ReadUInt16();
                Data = Reader.ReadBytes(dataLength);
            }
        }
    }
}
