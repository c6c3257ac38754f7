// Stands in for a fieldbus Ethernet module: the sockets, and the HICP text and SHICP binary answers on UDP 3250.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace FieldBusModule;

/// <summary>
/// One module on a LAN interface. Broadcasts are taken only when they arrive on the interface that
/// holds the module's address (a sender on the same host also gets its own looped-back copy), and
/// answers go out from that address. Every answer is built from Settings, under its lock.
/// </summary>
public sealed partial class ModuleStandIn : IDisposable
{
    private const int HicpPort = 3250;
    private const int EipPort = 44818;
    private const byte ChallengeValiditySeconds = 10;

    private readonly IPAddress _address;
    private readonly int _interfaceIndex;
    private readonly List<Socket> _sockets = new();
    private TcpListener _listener;
    private byte[] _challenge;
    private DateTime _challengeTime;

    public ModuleStandIn(IPAddress address, ModuleSettings settings)
    {
        _address = address;
        Settings = settings;
        Settings.IpAddress ??= address;
        _interfaceIndex = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(address)))
            .Select(n => n.GetIPProperties().GetIPv4Properties().Index)
            .DefaultIfEmpty(-1).First();
        if (_interfaceIndex < 0)
            throw new ArgumentException($"{address} is on no interface of this host");
    }

    public ModuleSettings Settings { get; }

    private byte[] MacBytes => Settings.MacAddress.Split('-').Select(p => Convert.ToByte(p, 16)).ToArray();

    public void Start()
    {
        StartUdp(HicpPort, AnswerHicp);
        StartUdp(EipPort, AnswerListIdentity);
        _listener = new TcpListener(_address, EipPort);
        _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _listener.Start();
        new Thread(AcceptLoop) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        _listener?.Stop();
        foreach (var socket in _sockets)
            socket.Dispose();
    }

    private void StartUdp(int port, Func<byte[], byte[]> answer)
    {
        var listen = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        listen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listen.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
        // On Linux, a socket bound to the broadcast address takes only broadcast datagrams, and a
        // unicast to the module's address lands on the reply socket, which nothing reads; so a
        // ListIdentity sent straight to the module goes unanswered here, while an EtherNet/IP
        // device also answers one sent to it directly.
        listen.Bind(new IPEndPoint(IPAddress.Broadcast, port));
        var reply = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        reply.Bind(new IPEndPoint(_address, port));
        _sockets.Add(listen);
        _sockets.Add(reply);

        new Thread(() =>
        {
            var buffer = new byte[2048];
            try
            {
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    var flags = SocketFlags.None;
                    var count = listen.ReceiveMessageFrom(buffer, 0, buffer.Length, ref flags, ref from, out var info);
                    if (info.Interface != _interfaceIndex)
                        continue;
                    byte[] response;
                    lock (Settings)
                        response = answer(buffer[..count]);
                    if (response != null)
                        reply.SendTo(response, from);
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                // closed by Dispose
            }
        }) { IsBackground = true }.Start();
    }

    #region HICP text

    private byte[] AnswerHicp(byte[] request)
    {
        if (request.Length > 0 && request[0] == 0xC1)
            return Settings.Secure ? AnswerShicp(request) : null;
        if (Settings.Secure)
            return null;

        var text = Encoding.ASCII.GetString(request).Replace("\0", "").Trim();
        if (text == "MODULESCAN")
            return Encoding.ASCII.GetBytes(HicpScanText());

        var fields = text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (fields.Length > 1 && fields[1] == "WINK" && IsMine(fields[0], "To:"))
        {
            Settings.WinkCount++;
            return null;
        }

        return fields.Length > 0 && IsMine(fields[0], "Configure:") ? Encoding.ASCII.GetBytes(HicpConfigure(fields)) : null;
    }

    private bool IsMine(string field, string prefix) =>
        field.StartsWith(prefix) && string.Equals(field[prefix.Length..].Trim(), Settings.MacAddress, StringComparison.OrdinalIgnoreCase);

    /// <summary>Twelve key = value fields.</summary>
    private string HicpScanText() => string.Join(";",
        $"ProtocolVersion = {Settings.ProtocolVersion}",
        $"FieldBusModuleType = {Settings.ModuleType}",
        $"ModuleVersion = {Settings.ModuleVersion}",
        $"MACAddress = {Settings.MacAddress}",
        $"IP = {Settings.IpAddress}",
        $"SubnetMask = {Settings.SubnetMask}",
        $"Gateway = {Settings.Gateway}",
        $"IsDHCPEnabled = {(Settings.Dhcp ? "ON" : "Off")}",
        $"IsPasswordEnabled = {(Settings.Password != "" ? "ON" : "Off")}",
        $"HostName = {Settings.HostName}",
        $"DNS1 = {Settings.Dns1}",
        $"DNS2 = {Settings.Dns2}");

    /// <summary>
    /// "Configure: MAC;[Password: x;][NewPassword = y;]IP = ..;...": checks the password, then all
    /// five addresses, before anything changes.
    /// </summary>
    private string HicpConfigure(string[] fields)
    {
        var password = "";
        var values = new Dictionary<string, string>();
        foreach (var field in fields.Skip(1))
        {
            if (field.StartsWith("Password:"))
                password = field["Password:".Length..].Trim();
            else if (field.Split('=', 2) is { Length: 2 } pair)
                values[pair[0].Trim()] = pair[1].Trim();
        }

        if (Settings.Password != "" && password != Settings.Password)
            return $"Invalid password: {Settings.MacAddress}";

        var names = new[] { "IP", "SubnetMask", "Gateway", "DNS1", "DNS2" };
        var addresses = new IPAddress[names.Length];
        for (var i = 0; i < names.Length; i++)
        {
            if (!values.TryGetValue(names[i], out var value) || !IPAddress.TryParse(value, out addresses[i]))
                return $"Invalid configuration: {Settings.MacAddress}";
        }

        (Settings.IpAddress, Settings.SubnetMask, Settings.Gateway, Settings.Dns1, Settings.Dns2) =
            (addresses[0], addresses[1], addresses[2], addresses[3], addresses[4]);
        Settings.Dhcp = values.GetValueOrDefault("IsDHCPEnabled", "").Equals("ON", StringComparison.OrdinalIgnoreCase);
        Settings.HostName = values.GetValueOrDefault("HostName", Settings.HostName);
        if (values.TryGetValue("NewPassword", out var newPassword))
            Settings.Password = newPassword;
        return $"Reconfigured: {Settings.MacAddress}";
    }

    #endregion

    #region SHICP binary

    /// <summary>
    /// Frame: 0xC1 0xAB, destination MAC, source MAC, flags, message type, little-endian payload
    /// length, payload. Types: 0 scan, 1 challenge, 2 configure, 3 wink.
    /// </summary>
    private byte[] AnswerShicp(byte[] frame)
    {
        if (frame.Length < 18)
            return null;
        var destination = frame[2..8];
        var pcMac = frame[8..14];
        var type = frame[15];
        var payload = frame[18..Math.Min(frame.Length, 18 + (frame[16] | (frame[17] << 8)))];

        if (type == 0 && destination.All(b => b == 0xFF))
            return ShicpFrame(pcMac, 0x01, 1, ShicpScanItems());
        if (!destination.SequenceEqual(MacBytes))
            return null;

        switch (type)
        {
            case 1:
                _challenge = RandomNumberGenerator.GetBytes(4);
                _challengeTime = DateTime.UtcNow;
                return ShicpFrame(pcMac, 0x01, 1, [.. _challenge, ChallengeValiditySeconds]);
            case 2:
            case 3:
                var error = CheckSignature(payload);
                if (error == null && type == 3)
                {
                    Settings.WinkCount++;
                    return ShicpFrame(pcMac, 0x01, 7, []);
                }

                error ??= ShicpConfigure(new ShicpItems(payload[36..]));
                return error == null ? ShicpFrame(pcMac, 0x01, 2, []) : ShicpFrame(pcMac, 0x03, ErrorMessageType(error.Value), [error.Value]);
            default:
                return ShicpFrame(pcMac, 0x03, 6, [0x03]);
        }
    }

    /// <summary>
    /// The payload starts with the challenge the module gave (used once, within its validity) and
    /// BLAKE2s-256 of password, challenge and the rest of the payload.
    /// </summary>
    private byte? CheckSignature(byte[] payload)
    {
        var challenge = _challenge;
        _challenge = null;
        if (payload.Length < 36 || challenge == null || !payload[..4].SequenceEqual(challenge) ||
            DateTime.UtcNow - _challengeTime > TimeSpan.FromSeconds(ChallengeValiditySeconds))
            return 0x02;

        byte[] input = [.. Encoding.UTF8.GetBytes(Settings.Password), .. challenge, .. payload[36..]];
        var digest = new Blake2sDigest(256);
        digest.BlockUpdate(input, 0, input.Length);
        var expected = new byte[32];
        digest.DoFinal(expected, 0);
        return payload[4..36].SequenceEqual(expected) ? null : (byte)0x01;
    }

    /// <summary>Items 0-4 addresses (reversed bytes), 5 DHCP, 6 host name, 7 new password.</summary>
    private byte? ShicpConfigure(ShicpItems items)
    {
        var addresses = Enumerable.Range(0, 5).Select(id => items.Get(id)).ToArray();
        if (addresses.Any(a => a is not { Length: 4 }))
            return 0x21;
        var hostName = Encoding.ASCII.GetString(items.Get(6) ?? []);
        if (hostName.Length > Settings.MaxHostNameLength)
            return 0x1F;
        var newPassword = items.Get(7);
        if (newPassword?.Length > Settings.MaxPasswordLength)
            return 0x20;

        var parsed = addresses.Select(a => new IPAddress(a.Reverse().ToArray())).ToArray();
        (Settings.IpAddress, Settings.SubnetMask, Settings.Gateway, Settings.Dns1, Settings.Dns2) =
            (parsed[0], parsed[1], parsed[2], parsed[3], parsed[4]);
        Settings.Dhcp = items.Get(5) is [1];
        Settings.HostName = hostName;
        if (newPassword != null)
            Settings.Password = Encoding.ASCII.GetString(newPassword);
        return null;
    }

    private static byte ErrorMessageType(byte error) => error switch
    {
        0x01 => 4,
        0x02 => 5,
        0x1F => 31,
        0x20 => 32,
        _ => 33,
    };

    private byte[] ShicpScanItems()
    {
        var items = new ShicpItems();
        items.Add(0, [(byte)(Settings.Password != "" ? 1 : 0)]);
        items.Add(1, Encoding.ASCII.GetBytes(Settings.ModuleVersion));
        items.Add(2, Encoding.ASCII.GetBytes(Settings.ModuleType));
        items.Add(3, [0x03]);
        items.Add(4, Settings.IpAddress.GetAddressBytes().Reverse().ToArray());
        items.Add(5, Settings.SubnetMask.GetAddressBytes().Reverse().ToArray());
        items.Add(6, Settings.Gateway.GetAddressBytes().Reverse().ToArray());
        items.Add(7, Settings.Dns1.GetAddressBytes().Reverse().ToArray());
        items.Add(8, Settings.Dns2.GetAddressBytes().Reverse().ToArray());
        items.Add(9, [(byte)(Settings.Dhcp ? 1 : 0)]);
        items.Add(10, Encoding.ASCII.GetBytes(Settings.HostName));
        items.Add(11, [(byte)Settings.MaxHostNameLength]);
        items.Add(12, [(byte)Settings.MaxPasswordLength]);
        return items.Bytes.ToArray();
    }

    private byte[] ShicpFrame(byte[] pcMac, byte flags, byte type, byte[] payload) =>
        [0xC1, 0xAB, .. pcMac, .. MacBytes, flags, type, (byte)payload.Length, (byte)(payload.Length >> 8), .. payload];

    /// <summary>Payload items: id, length, data.</summary>
    private sealed class ShicpItems
    {
        public readonly List<byte> Bytes = new();

        public ShicpItems(byte[] bytes = null) => Bytes.AddRange(bytes ?? []);

        public void Add(int id, byte[] data) => Bytes.AddRange([(byte)id, (byte)data.Length, .. data]);

        public byte[] Get(int id)
        {
            for (var i = 0; i + 1 < Bytes.Count; i += 2 + Bytes[i + 1])
            {
                if (Bytes[i] == id && i + 2 + Bytes[i + 1] <= Bytes.Count)
                    return Bytes.GetRange(i + 2, Bytes[i + 1]).ToArray();
            }

            return null;
        }
    }

    #endregion
}
