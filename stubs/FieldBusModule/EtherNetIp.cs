// Stands in for a fieldbus Ethernet module: its EtherNet/IP side, ListIdentity on UDP 44818 and CIP requests over TCP 44818.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace FieldBusModule;

public sealed partial class ModuleStandIn
{
    private const ushort ListIdentityCommand = 0x63;
    private const ushort RegisterSessionCommand = 0x65;
    private const ushort UnRegisterSessionCommand = 0x66;
    private const ushort SendRRDataCommand = 0x6F;

    /// <summary>TCP/IP interface writes (class 0xF5) wait here until the next reset.</summary>
    private readonly Dictionary<ushort, byte[]> _pendingTcpIp = new();

    private byte[] AnswerListIdentity(byte[] request)
    {
        if (request.Length < 24 || BinaryPrimitives.ReadUInt16LittleEndian(request) != ListIdentityCommand)
            return null;

        var name = Encoding.ASCII.GetBytes(Settings.ProductName);
        byte[] item =
        [
            .. U16(1), 0, 2, (byte)(EipPort >> 8), EipPort & 0xFF, .. Settings.IpAddress.GetAddressBytes(), .. new byte[8],
            .. U16(Settings.VendorId), .. U16(Settings.DeviceType), .. U16(Settings.ProductCode),
            (byte)Settings.Revision.Major, (byte)Settings.Revision.Minor, .. U16(0), .. U32(Settings.SerialNumber),
            (byte)name.Length, .. name, Settings.State,
        ];
        return Encapsulate(ListIdentityCommand, 0, 0, request[12..20], [.. U16(1), .. U16(0x0C), .. U16(item.Length), .. item]);
    }

    private void AcceptLoop()
    {
        try
        {
            while (true)
            {
                var client = _listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException)
        {
            // stopped by Dispose
        }
    }

    /// <summary>One session per connection: register, then SendRRData requests until unregister.</summary>
    private void Serve(TcpClient client)
    {
        using var _ = client;
        using var stream = client.GetStream();
        uint session = 0;
        try
        {
            while (true)
            {
                var header = new byte[24];
                stream.ReadExactly(header);
                var payload = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
                stream.ReadExactly(payload);
                var command = BinaryPrimitives.ReadUInt16LittleEndian(header);
                var handle = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                var context = header[12..20];

                byte[] reply;
                if (command == UnRegisterSessionCommand)
                    return;
                if (command == RegisterSessionCommand)
                {
                    session = (uint)Random.Shared.Next(1, int.MaxValue);
                    reply = Encapsulate(command, session, 0, context, payload);
                }
                else if (command != SendRRDataCommand)
                    reply = Encapsulate(command, handle, 0x01, context, []);
                else if (session == 0 || handle != session)
                    reply = Encapsulate(command, handle, 0x64, context, []);
                else
                {
                    byte[] cip;
                    lock (Settings)
                        cip = AnswerCip(UnconnectedData(payload));
                    reply = Encapsulate(command, session, 0, context,
                        [0, 0, 0, 0, 0, 0, .. U16(2), .. U16(0), .. U16(0), .. U16(0xB2), .. U16(cip.Length), .. cip]);
                }

                stream.Write(reply);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException)
        {
            // the client closed the connection
        }
    }

    /// <summary>The unconnected data item (0xB2) of the common packet after interface handle and timeout.</summary>
    private static byte[] UnconnectedData(byte[] payload)
    {
        var offset = 8;
        for (var i = 0; i < BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(6)); i++)
        {
            var type = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(offset));
            var length = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(offset + 2));
            if (type == 0xB2)
                return payload[(offset + 4)..(offset + 4 + length)];
            offset += 4 + length;
        }

        return [];
    }

    /// <summary>
    /// Service, path size in words, logical path (8- or 16-bit class, instance, attribute
    /// segments), data. The reply: service | 0x80, 0, general status, 0, data.
    /// </summary>
    private byte[] AnswerCip(byte[] request)
    {
        if (request.Length < 2)
            return [0x80, 0, 0x04, 0];
        var service = request[0];
        var pathEnd = 2 + (request[1] * 2);
        ushort cls = 0, instance = 0, attribute = 0;
        for (var i = 2; i < pathEnd;)
        {
            var wide = (request[i] & 0x01) != 0;
            var value = wide ? BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(i + 2)) : request[i + 1];
            switch (request[i] & 0xFC)
            {
                case 0x20: cls = value; break;
                case 0x24: instance = value; break;
                case 0x30: attribute = value; break;
            }

            i += wide ? 4 : 2;
        }

        var data = request[pathEnd..];
        var (status, reply) = service switch
        {
            0x0E => GetAttribute(cls, instance, attribute),
            0x10 => SetAttribute(cls, instance, attribute, data),
            0x05 when cls == 0x01 => Reset(),
            0x51 when cls == 0x44 => ModbusIdentification(data),
            _ => ((byte)0x08, Array.Empty<byte>()),
        };
        return [(byte)(service | 0x80), 0, status, 0, .. reply];
    }

    private (byte, byte[]) GetAttribute(ushort cls, ushort instance, ushort attribute)
    {
        // Attributes 1, 2 and 4 of class 0xF5 are not built here and fall through to the
        // Attributes table, which holds none of them by default, so they answer 0x14; an
        // EtherNet/IP device answers all of attributes 1 to 6 of its TCP/IP interface object.
        byte[] value = (cls, instance, attribute) switch
        {
            (0xF5, 1, 3) => U32((uint)(Settings.Dhcp ? 2 : 0) | (Settings.DnsEnabled ? 0x10u : 0)),
            (0xF5, 1, 5) =>
            [
                .. Udint(Settings.IpAddress), .. Udint(Settings.SubnetMask), .. Udint(Settings.Gateway),
                .. Udint(Settings.Dns1), .. Udint(Settings.Dns2), .. CipString(Settings.DomainName),
            ],
            (0xF5, 1, 6) => CipString(Settings.HostName),
            (0xF6, 1, 3) => MacBytes,
            _ => Settings.Attributes.GetValueOrDefault((cls, instance, attribute)),
        };
        return value == null ? ((byte)0x14, []) : ((byte)0, value);
    }

    private (byte, byte[]) SetAttribute(ushort cls, ushort instance, ushort attribute, byte[] data)
    {
        if (cls == 0xF5 && instance == 1 && attribute is 3 or 5 or 6)
            _pendingTcpIp[attribute] = data;
        else if (cls == 0x04 && attribute == 3 && Settings.Attributes.ContainsKey((cls, instance, attribute)))
        {
            Settings.Attributes[(cls, instance, 3)] = data;
            Settings.Attributes[(cls, instance, 4)] = U16(data.Length);
        }
        else
            return (0x0E, []);
        return (0, []);
    }

    /// <summary>The reset takes up the TCP/IP interface settings written since the last one.</summary>
    private (byte, byte[]) Reset()
    {
        if (_pendingTcpIp.Remove(3, out var control))
        {
            var word = BinaryPrimitives.ReadUInt32LittleEndian(control);
            Settings.Dhcp = (word & 0x0F) == 2;
            Settings.DnsEnabled = (word & 0x10) != 0;
        }

        if (_pendingTcpIp.Remove(5, out var configuration))
        {
            var addresses = Enumerable.Range(0, 5).Select(i => new IPAddress(configuration[(i * 4)..(i * 4 + 4)].Reverse().ToArray())).ToArray();
            (Settings.IpAddress, Settings.SubnetMask, Settings.Gateway, Settings.Dns1, Settings.Dns2) =
                (addresses[0], addresses[1], addresses[2], addresses[3], addresses[4]);
            Settings.DomainName = ReadCipString(configuration, 20);
        }

        if (_pendingTcpIp.Remove(6, out var hostName))
            Settings.HostName = ReadCipString(hostName, 0);
        Settings.RebootCount++;
        return (0, []);
    }

    /// <summary>Modbus Read Device Identification (0x2B / 0x0E) passed through the Modbus object.</summary>
    private (byte, byte[]) ModbusIdentification(byte[] data)
    {
        if (data is not [0x2B, 0x0E, _, _])
            return (0x20, []);
        var objects = new List<byte>();
        // All identification objects go back whatever read code (data[2]) and object id (data[3])
        // the request carries, and in one answer; under Modbus a basic request, read code 1, gets
        // only objects 0 to 2.
        for (var id = 0; id < Settings.ModbusIdentification.Length; id++)
        {
            var text = Encoding.ASCII.GetBytes(Settings.ModbusIdentification[id]);
            objects.AddRange([(byte)id, (byte)text.Length, .. text]);
        }

        return (0, [0x2B, 0x0E, data[2], 0x02, 0, 0, (byte)Settings.ModbusIdentification.Length, .. objects]);
    }

    private static byte[] Encapsulate(ushort command, uint session, uint status, byte[] context, byte[] payload) =>
        [.. U16(command), .. U16(payload.Length), .. U32(session), .. U32(status), .. context, 0, 0, 0, 0, .. payload];

    private static byte[] U16(int value) => ModuleSettings.U16(value);

    private static byte[] U32(uint value) => [(byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24)];

    private static byte[] Udint(IPAddress address) => address.GetAddressBytes().Reverse().ToArray();

    private static byte[] CipString(string text)
    {
        var chars = Encoding.ASCII.GetBytes(text ?? "");
        return [.. U16(chars.Length), .. chars, .. (chars.Length % 2 == 1 ? new byte[] { 0 } : [])];
    }

    private static string ReadCipString(byte[] data, int offset) =>
        Encoding.ASCII.GetString(data, offset + 2, BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset)));
}
