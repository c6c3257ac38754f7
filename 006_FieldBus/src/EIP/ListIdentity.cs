namespace FieldBus.EIP
{
    using System;
    using System.Buffers.Binary;
    using System.Net;
    using System.Text;
    using FieldBus.EIP.Enums;

    /// <summary>
    /// The identity request sent by broadcast over UDP; it is a header with no payload.
    /// </summary>
    internal class ListIdentity : EthernetMessage
    {
        public ListIdentity(uint sessionHandle, uint options) : base(sessionHandle)
        {
            MessageBytes = new EncapsulationHeader
            {
                Command = CommandsEnum.ListIdentity,
                SessionHandle = sessionHandle,
                Options = options,
            }.GetBytes();
        }
    }

    /// <summary>
    /// Reads the one identity item of a ListIdentity reply: item count, type and length, the
    /// protocol version, the socket address (big-endian, as sockaddr_in) and then the little-endian
    /// identity fields, the product name as a one-byte length and text, and the state.
    /// </summary>
    internal class ListIdentityResponse
    {
        public ListIdentityResponse(byte[] responseBytes)
        {
            Header = new EncapsulationHeader(responseBytes);
            var item = responseBytes.AsSpan(EncapsulationHeader.Length + 8);

            SocketAddress = new SocketAddress
            {
                SinFamily = BinaryPrimitives.ReadInt16BigEndian(item),
                SinPort = BinaryPrimitives.ReadUInt16BigEndian(item.Slice(2)),
                SinIpAddress = new IPAddress(item.Slice(4, 4)),
                SinZero = item.Slice(8, 8).ToArray(),
            };
            Ip = SocketAddress.SinIpAddress;
            VendorId = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(16));
            DeviceType = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(18));
            ProductCode = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(20));
            Revision = new Version(item[22], item[23]);
            Status = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(24));
            SerialNumber = BinaryPrimitives.ReadUInt32LittleEndian(item.Slice(26));
            int nameLength = item[30];
            ProductName = Encoding.ASCII.GetString(item.Slice(31, nameLength));
            State = item[31 + nameLength];
        }

        public EncapsulationHeader Header { get; }

        public SocketAddress SocketAddress { get; }

        public IPAddress Ip { get; }

        public int VendorId { get; }

        public int DeviceType { get; }

        public int ProductCode { get; }

        public Version Revision { get; }

        public uint SerialNumber { get; }

        public ushort Status { get; }

        public byte State { get; }

        public string ProductName { get; }
    }
}
