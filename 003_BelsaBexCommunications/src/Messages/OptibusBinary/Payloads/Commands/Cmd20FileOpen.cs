/*
 * Opens a file on the device and returns a handle for later reads, writes and close. The request
 * is the operation, two reserved zero bytes, the file name with a 16-bit length, and a zero
 * path-length byte. The reply carries a status and a 16-bit handle.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd20FileOpenSend : PayloadSend
    {
        public Cmd20FileOpenSend(string fileName, FileOperation operation) : base(CommandId.FileOpen) 
        { 
            Writer.WriteEnum(operation);
            Writer.Write((ushort)0); // Reserved
            Writer.WriteStringWithLength16(fileName);

            // Path - always send as empty
            byte pathLen = 0;
            Writer.WriteByte(pathLen);
        }
    }

    internal class Cmd20FileOpenReceive : PayloadReceive
    {
        public FileStatus Status { get; }
        public ushort FileHandle { get; }

        public Cmd20FileOpenReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            Status = Reader.ReadEnumByte<FileStatus>();
            // The handle is read whatever the status is, so it is meaningful only when Status
            // reports success.
            FileHandle = Reader.ReadUInt16();
        }
    }
}
