namespace FieldBus.EIP
{
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;
    using FieldBus.EIP.Enums;

    /// <summary>
    /// An encapsulated request ready to send: the 24-byte header followed by its payload.
    /// </summary>
    internal abstract class EthernetMessage
    {
        /// <summary>
        /// CIP service codes used by the requests.
        /// </summary>
        protected const byte ResetService = 0x05;
        protected const byte GetAttributeSingleService = 0x0E;
        protected const byte SetAttributeSingleService = 0x10;

        protected EthernetMessage(uint sessionHandle)
        {
            SessionHandle = sessionHandle;
        }

        protected uint SessionHandle { get; private set; }

        protected byte[] MessageBytes { get; set; }

        public byte[] GetMessageBytes()
        {
            return MessageBytes;
        }

        /// <summary>
        /// Stamps the session handle into bytes 4 to 7 of the header already built.
        /// </summary>
        public void UpdateSessionHandle(uint sessionHandle)
        {
            SessionHandle = sessionHandle;
            BinaryPrimitives.WriteUInt32LittleEndian(MessageBytes.AsSpan(4, 4), sessionHandle);
        }

        /// <summary>
        /// Builds a SendRRData message carrying one unconnected CIP request: the service, a logical
        /// path to class, instance and (when given) attribute, then the request data.
        /// </summary>
        protected static byte[] BuildCipRequest(uint sessionHandle, byte service, ushort classId, ushort instance, ushort? attribute, byte[] data)
        {
            var path = new List<byte>();
            AddPathSegment(path, 0x20, classId);
            AddPathSegment(path, 0x24, instance);
            if (attribute.HasValue)
            {
                AddPathSegment(path, 0x30, attribute.Value);
            }

            var cip = new List<byte> { service, (byte)(path.Count / 2) };
            cip.AddRange(path);
            cip.AddRange(data ?? Array.Empty<byte>());

            var packet = new CommonPacket { DataLength = (ushort)cip.Count };
            packet.Data.AddRange(cip);

            // Interface handle (4 bytes, always 0 for CIP) and timeout (2 bytes) precede the packet.
            var payload = new List<byte>(new byte[6]);
            payload.AddRange(packet.GetBytes());

            var header = new EncapsulationHeader
            {
                Command = CommandsEnum.SendRRData,
                PayloadLength = (ushort)payload.Count,
                SessionHandle = sessionHandle,
            };

            var bytes = new List<byte>(header.GetBytes());
            bytes.AddRange(payload);
            return bytes.ToArray();
        }

        /// <summary>
        /// An 8-bit logical segment when the value fits, otherwise the 16-bit form with its pad
        /// byte, so the path always stays a whole number of words.
        /// </summary>
        private static void AddPathSegment(List<byte> path, byte segmentType, ushort value)
        {
            if (value <= byte.MaxValue)
            {
                path.Add(segmentType);
                path.Add((byte)value);
            }
            else
            {
                path.AddRange(new byte[] { (byte)(segmentType | 0x01), 0, (byte)value, (byte)(value >> 8) });
            }
        }
    }

    /// <summary>
    /// The 24-byte little-endian encapsulation header: command, payload length, session handle,
    /// status, 8-byte sender context and options.
    /// </summary>
    internal class EncapsulationHeader
    {
        public const int Length = 24;

        public EncapsulationHeader()
        {
        }

        /// <summary>
        /// Reads the header from the start of a received message.
        /// </summary>
        public EncapsulationHeader(byte[] bytes)
        {
            var span = bytes.AsSpan();
            Command = (CommandsEnum)BinaryPrimitives.ReadUInt16LittleEndian(span);
            PayloadLength = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(2));
            SessionHandle = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(4));
            Status = (StatusEnum)BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(8));
            SenderContext = span.Slice(12, 8).ToArray();
            Options = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(20));
        }

        public CommandsEnum Command { get; set; }

        public ushort PayloadLength { get; set; }

        public uint SessionHandle { get; set; }

        public StatusEnum Status { get; set; } = StatusEnum.Success;

        public byte[] SenderContext { get; set; } = new byte[8];

        public uint Options { get; set; }

        public byte[] GetBytes()
        {
            var bytes = new byte[Length];
            var span = bytes.AsSpan();
            BinaryPrimitives.WriteUInt16LittleEndian(span, (ushort)Command);
            BinaryPrimitives.WriteUInt16LittleEndian(span.Slice(2), PayloadLength);
            BinaryPrimitives.WriteUInt32LittleEndian(span.Slice(4), SessionHandle);
            BinaryPrimitives.WriteUInt32LittleEndian(span.Slice(8), (uint)Status);
            SenderContext.AsSpan(0, 8).CopyTo(span.Slice(12));
            BinaryPrimitives.WriteUInt32LittleEndian(span.Slice(20), Options);
            return bytes;
        }
    }
}
