// Stand-in for a drive: the drive's Ethernet option on loopback (UDP discovery and open session, TCP session on port 47850).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DriveSimulator;

/// <summary>
/// The Ethernet option in front of the drives. Messages are the protocol id (8 bytes), session
/// handle, type, identifier, then a length-prefixed body. Drive packets (0x0102) carry Optibus
/// ASCII for the Gen2 drive, Modbus packets (0x0104) carry Modbus RTU frames for the Gen3 drive.
/// Its discovery is answered to its own address and to the broadcast a scan sends; its own settings
/// are parameters of the Gen3 drive (unique ids 51011 to 52024), its firmware versions the drive's.
/// </summary>
public sealed class EthernetModule : IDisposable
{
    public const int Port = 47850;
    static readonly byte[] ProtocolId = [0xE9, 0xFE, 0x39, 0xD3, 0x99, 0xF3, 0x35, 0x08];

    readonly Gen2Drive _gen2;
    readonly Gen3Drive _gen3;
    readonly UdpClient _udp, _broadcast = new();
    readonly TcpListener _tcp;
    readonly CancellationTokenSource _stop = new();
    uint _session;

    public EthernetModule(string ipAddress, Gen2Drive gen2, Gen3Drive gen3)
    {
        IpAddress = ipAddress;
        _gen2 = gen2;
        _gen3 = gen3;
        var endPoint = new IPEndPoint(IPAddress.Parse(ipAddress), Port);
        _udp = new UdpClient(endPoint);
        _broadcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _broadcast.Client.Bind(new IPEndPoint(IPAddress.Broadcast, Port));
        _tcp = new TcpListener(endPoint);
        _tcp.Start();
        gen3.Parameters[(510, 11, 0)] = new(0, 0, 1);       // Ethernet protocol: Modbus TCP
        gen3.Parameters[(510, 38, 0)] = new(1, 0, 255, readOnly: true); // module type
        gen3.Parameters[(520, 12, 0)] = new(0, 0, 10);      // module 2 selection
        gen3.Parameters[(520, 22, 0)] = new(1, 0, 2);       // selected output assemblies
        gen3.Parameters[(520, 23, 0)] = new(100, 0, 65535); // module 1: assembly 1
        gen3.Parameters[(520, 24, 0)] = new(150, 0, 65535); // module 1: assembly 2
        _ = Task.Run(() => UdpLoop(_udp));
        _ = Task.Run(() => UdpLoop(_broadcast));
        _ = Task.Run(TcpLoop);
    }

    public string IpAddress { get; }
    public string SerialNumber { get; } = "SIM-ETH-0001";
    /// <summary>Whether a program holds a session; the module takes one session at a time.</summary>
    public bool SessionOpen => _session != 0;
    /// <summary>Writes each session reply in two pieces, as a reply split over TCP segments arrives.</summary>
    public bool SplitReplies { get; set; }

    #region framing
    static byte[] Message(uint session, byte type, ushort id, IEnumerable<byte> afterHeader) =>
        [.. ProtocolId, (byte)(session >> 24), (byte)(session >> 16), (byte)(session >> 8), (byte)session, type, (byte)(id >> 8), (byte)id, .. afterHeader];

    static byte[] Length(int n) => n < 128 ? [(byte)n] : n <= 0xFF ? [0x81, (byte)n] : [0x82, (byte)(n >> 8), (byte)n];
    static byte[] WithLength(byte[] body) => [.. Length(body.Length), .. body];
    static byte[] Text(string s) => WithLength(Encoding.UTF8.GetBytes(s));

    static int ReadLength(byte[] m, ref int at)
    {
        int n = m[at++];
        if ((n & 0x80) == 0) return n;
        var count = n & 0x7F;
        n = 0;
        for (var i = 0; i < count; i++) n = n * 256 + m[at++];
        return n;
    }

    static bool IsMessage(byte[] m) => m.Length >= 16 && m.AsSpan(0, 8).SequenceEqual(ProtocolId);
    static ushort IdOf(byte[] m) => (ushort)((m[13] << 8) | m[14]);
    static uint SessionOf(byte[] m) => (uint)((m[8] << 24) | (m[9] << 16) | (m[10] << 8) | m[11]);
    #endregion

    /// <summary>Takes the requests that reach one socket; the answers go out from the module's own address.</summary>
    async Task UdpLoop(UdpClient socket)
    {
        while (!_stop.IsCancellationRequested)
        {
            UdpReceiveResult received;
            try { received = await socket.ReceiveAsync(_stop.Token); }
            catch { return; }
            var m = received.Buffer;
            if (!IsMessage(m)) continue;
            byte[]? reply = IdOf(m) switch
            {
                Wire.IdDiscovery => Message(0, Wire.TypeResponse, Wire.IdDiscovery, WithLength(
                    [2, .. Text("SIM"), .. Text("ETH-SIM"), .. Text("Stand-in"), .. Hundredths(_gen3.EthernetVersion), 0, 0, 0, 0, 0, 1, .. Text(SerialNumber),
                     .. WithLength([0x02, 0, 0, 0, 0, 1]), .. Text("web server " + _gen3.WebserverVersion), .. Text(IpAddress),
                     .. Text(""), .. Hundredths(_gen3.ProtocolVersion), 0, 0])),
                Wire.IdOpenSession => OpenSession(),
                _ => null
            };
            if (reply != null) await _udp.SendAsync(reply, reply.Length, received.RemoteEndPoint);
        }
    }

    byte[] OpenSession()
    {
        _session = (uint)Random.Shared.Next(1, int.MaxValue);
        return Message(_session, Wire.TypeResponse, Wire.IdOpenSession,
            WithLength([.. BigEndian(5000), .. BigEndian(30000), .. Text(IpAddress), .. BigEndian(Port), .. Text("stand-in")]));
    }

    static byte[] BigEndian(int v) => [(byte)(v >> 8), (byte)v];
    static byte[] Hundredths(string version) => BigEndian((int)(decimal.Parse(version, CultureInfo.InvariantCulture) * 100));

    async Task TcpLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _tcp.AcceptTcpClientAsync(_stop.Token); }
            catch { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    async Task Serve(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var buffer = new byte[8192];
        while (!_stop.IsCancellationRequested)
        {
            int n;
            try { n = await stream.ReadAsync(buffer, _stop.Token); }
            catch { return; }
            if (n == 0) return;
            var m = buffer[..n];
            if (!IsMessage(m)) continue;
            var reply = Session(m);
            if (reply == null) continue;
            var first = SplitReplies ? reply.Length / 2 : reply.Length;
            await stream.WriteAsync(reply.AsMemory(0, first), _stop.Token);
            if (first == reply.Length) continue;
            await Task.Delay(50);
            await stream.WriteAsync(reply.AsMemory(first), _stop.Token);
        }
    }

    byte[]? Session(byte[] m)
    {
        var session = SessionOf(m);
        var id = IdOf(m);
        if (session != _session || _session == 0) return Ack(session, id, Wire.AckUnknownMessage);
        var at = 15;
        var length = ReadLength(m, ref at);
        var body = m[at..Math.Min(m.Length, at + length)];
        switch (id)
        {
            case Wire.IdConnect:
            case Wire.IdKeepAlive:
                return Ack(session, id, Wire.AckSuccess);
            case Wire.IdDisconnect:
                _session = 0;
                return Ack(session, id, Wire.AckSuccess);
            case Wire.IdConfigureSession:
                return [.. Ack(session, id, Wire.AckSuccess), 0];
            case Wire.IdSessionStatus:
                return Message(session, Wire.TypeResponse, id,
                    WithLength([1, .. BigEndian(Wire.PrimarySessionActive), 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0x10, 0]));
            case Wire.IdDrivePacket:
                return Message(session, Wire.TypeDataTransfer, id, WithLength([0, 0, 0x10, 0, .. DrivePackets(body[4..])]));
            case Wire.IdDrivePacketModbus:
                var p = 4;
                var sequence = body[p..(p + 2)];
                p += 2;
                var frameLength = ReadLength(body, ref p);
                var answer = _gen3.Answer(body[p..(p + frameLength)]);
                return Message(session, Wire.TypeDataTransfer, id,
                    WithLength([0, 0, 0x10, 0, .. sequence, .. answer == null ? [0] : WithLength(answer)]));
            default:
                return Ack(session, id, Wire.AckUnknownMessage);
        }
    }

    /// <summary>Each Optibus packet (sequence number, length, bytes) goes to the Gen2 drive; its answers come back under the same numbers.</summary>
    IEnumerable<byte> DrivePackets(byte[] packets)
    {
        var result = new List<byte>();
        var at = 0;
        while (at + 2 < packets.Length)
        {
            var sequence = packets[at..(at + 2)];
            at += 2;
            var n = ReadLength(packets, ref at);
            var answer = _gen2.Answer(packets[at..(at + n)]);
            at += n;
            if (answer != null) result.AddRange([.. sequence, .. WithLength(answer)]);
        }
        return result;
    }

    static byte[] Ack(uint session, ushort id, ushort status) => Message(session, Wire.TypeAcknowledgement, id, BigEndian(status));

    public void Dispose()
    {
        _stop.Cancel();
        _udp.Dispose();
        _broadcast.Dispose();
        _tcp.Stop();
    }
}
