/*
 * Plain mutable value holding family, port, address and padding; SinIpAddress and SinZero start
 * null.
 */
using System.Net;

namespace FieldBus.EIP
{
    public struct SocketAddress
    {
        public int SinFamily { get; set; }
        public int SinPort { get; set; }
        public IPAddress SinIpAddress { get; set; }
        public byte[] SinZero { get; set; }
    }
}
