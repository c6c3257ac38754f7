/*
 * Deletes a file given its path. The path is written with a 16-bit length and is followed by a
 * zero file-name length byte. The reply is one status byte.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd26FileDeleteSend : PayloadSend
    {
        public Cmd26FileDeleteSend(string path) : base(CommandId.FileDelete) 
        { 
            Writer.WriteStringWithLength16(path);
            byte fileNameLength = 0;
            Writer.WriteByte(fileNameLength);
        }
    }

    internal class Cmd26FileDeleteReceive : PayloadReceive
    {
        public Cmd26FileDeleteReceive(byte[] payloadBytes) : base(payloadBytes) 
        { 
            Status = Reader.ReadEnumByte<FileStatus>();
        }

        public FileStatus Status { get;  }
    }
}
