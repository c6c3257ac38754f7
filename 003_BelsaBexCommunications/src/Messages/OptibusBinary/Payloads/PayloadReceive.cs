/*
 * Base for received command payloads. It checks that there is at least one byte, then reads the
 * command byte, so derived constructors continue reading from the byte after it.
 */
using System;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads
{
    internal abstract class PayloadReceive : IPayload
    {
        protected BigEndianBinaryReader Reader;

        protected PayloadReceive(byte[] payloadBytes)
        {
            if (payloadBytes == null)
            {
                throw new ArgumentNullException(nameof(payloadBytes));
            }

            if (payloadBytes.Length < 1)
            {
                throw new OptibusLengthException(1, payloadBytes.Length, 1);
            }

            Reader = new BigEndianBinaryReader(payloadBytes);
            CmdId = GetCommandId(Reader.ReadByte());
        }

        public CommandId CmdId { get; }

        public static CommandId GetCommandId(byte cmd)
        {
            // The top bit is ignored, so 0x8C and 0x0C give the same id. The exception reports the
            // unmasked byte.
            byte id = (byte)(cmd & 0x7F);
            
            if (Enum.IsDefined(typeof(CommandId), id))
            {
                return (CommandId)id;
            }

            throw new OptibusInvalidCmdException($"CMD 0x{cmd:X2} is unknown");
        }
    }
}
