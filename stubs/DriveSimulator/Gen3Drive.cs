// Stand-in for a drive: a Gen3 drive answering Modbus RTU and Optibus binary (inside Modbus function 0x51) from its own state.
using System.Buffers.Binary;
using System.Text;

namespace DriveSimulator;

/// <summary>
/// A Gen3 drive. Its parameters (group, parameter, sub-index) answer Optibus binary object reads,
/// writes, information and traversal; the same table answers Modbus holding registers, register
/// 100 * group + parameter. Files live in a small file system; /scope/config, /scope/info and
/// /scope/data belong to the scope, which captures when armed (P14-04) and then disarms, or in
/// continuous mode streams a run until it is disarmed.
/// </summary>
public sealed partial class Gen3Drive
{
    public sealed class Parameter(int value, int min, int max, int precision = 0, int units = 0, bool readOnly = false)
    {
        public int Value = value, FactoryDefault = value, UserDefault = value;
        public readonly int Min = min, Max = max, Precision = precision, Units = units;
        public readonly bool ReadOnly = readOnly;
    }

    public Gen3Drive(byte address = 2)
    {
        Address = address;
        for (var p = 1; p <= 10; p++) Parameters[(1, p, 0)] = new Parameter(p * 10, 0, 1000, p == 2 ? 1 : 0, 1);
        for (var p = 1; p <= 5; p++) Parameters[(2, p, 0)] = new Parameter(p, 0, 100);
        Parameters[(0, 1, 0)] = new Parameter(0, 0, 65535, readOnly: true);   // motor speed
        Parameters[(0, 2, 0)] = new Parameter(0, 0, 65535, 1, readOnly: true); // motor current
        Parameters[(0, 3, 0)] = new Parameter(540, 0, 1000, readOnly: true);  // DC bus voltage
        Parameters[(0, 10, 0)] = new Parameter(0, 0, 255, readOnly: true);    // trip code
        Parameters[(0, 5, 0)] = new Parameter(0, 0, 65535, readOnly: true);   // id of the option fitted (12547: lift encoder)
        Parameters[(14, 3, 0)] = new Parameter(0, 0, 1);                      // scope capture mode
        Parameters[(14, 4, 0)] = new Parameter(0, 0, 1);                      // scope arm
        Files["/model/info"] = ModelInfo();
    }

    /// <summary>Scheme 0 model information, little-endian: versions, checksums, id, serial number and ratings.</summary>
    byte[] ModelInfo()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write("DRF\0"u8);
        w.Write((ushort)80);
        w.Write(Packed(SoftwareVersion)); w.Write(Packed(PowerstageSoftwareVersion)); w.Write(0x19010700u);   // IO and power stage as installed, database 25.1.7
        w.Write((ushort)0x1234); w.Write((ushort)0x4321); w.Write((ushort)0);
        w.Write((ushort)0x3000); w.Write((ushort)1); w.Write(123456789UL);
        w.Write((ushort)1); w.Write((ushort)1);
        w.Write((byte)2); w.Write((byte)0x33); w.Write((byte)0); w.Write((byte)20);
        w.Write((ushort)400); w.Write((ushort)480); w.Write((ushort)95); w.Write((ushort)140); w.Write((ushort)400); w.Write((ushort)50);
        w.Write((byte)50); w.Write((byte)1); w.Write((byte)2); w.Write((byte)0);
        w.Write((ushort)0); w.Write((ushort)0); w.Write(0x0101u); w.Write(0u); w.Write(0u);
        w.Write((ushort)800); w.Write((ushort)40);
        return ms.ToArray();
    }

    /// <summary>"major.minor" as the model information holds a version: one byte each, most significant first.</summary>
    static uint Packed(string version)
    {
        var v = Version.Parse(version);
        return (uint)(v.Major << 24 | v.Minor << 16);
    }

    public byte Address { get; }
    public SortedDictionary<(int Group, int Parameter, int Sub), Parameter> Parameters { get; } = new();
    public Dictionary<string, byte[]> Files { get; } = new();
    public int TripCode { get => Parameters[(0, 10, 0)].Value; set => Parameters[(0, 10, 0)].Value = value; }
    public bool Winked { get; private set; }
    public int Resets { get; private set; }
    /// <summary>Line noise: while set, every Modbus answer goes out with a wrong CRC.</summary>
    public bool CorruptChecksums { get; set; }

    readonly Dictionary<ushort, OpenFile> _handles = new();
    ushort _nextHandle = 1;
    sealed class OpenFile(string path, bool write) { public string Path = path; public bool Write = write; public int Position; public List<byte> Data = []; }

    void UpdateLiveValues()
    {
        var speed = Parameters[(1, 1, 0)].Value;
        Parameters[(0, 1, 0)].Value = TripCode == 0 ? speed : 0;
        Parameters[(0, 2, 0)].Value = Parameters[(0, 1, 0)].Value / 10;
    }

    #region Modbus RTU
    /// <summary>Takes one Modbus RTU request from the line, or null while it is incomplete.</summary>
    public static byte[]? TakeFrame(List<byte> buffer)
    {
        while (buffer.Count >= 4)
        {
            var length = buffer[1] switch
            {
                1 or 2 or 3 or 4 or 5 or 6 => 8,
                15 or 16 => buffer.Count > 6 ? 9 + buffer[6] : int.MaxValue,
                0x2B => 7,
                0x51 => 4 + ((buffer[2] << 8) | buffer[3]),
                _ => -1
            };
            if (length < 0) { buffer.RemoveAt(0); continue; }
            if (buffer.Count < length) return null;
            var frame = buffer.GetRange(0, length).ToArray();
            if (Crc.Modbus(frame) != 0) { buffer.RemoveAt(0); continue; }
            buffer.RemoveRange(0, length);
            return frame;
        }
        return null;
    }

    /// <summary>The drive's answer to one Modbus RTU frame, or null when it is not addressed to it.</summary>
    public byte[]? Answer(byte[] frame)
    {
        lock (this)
        {
            // A frame to address 0 is dropped like one to any other address, so a broadcast write
            // changes nothing here, whereas under Modbus a server carries out a broadcast write
            // and sends no reply.
            if (frame.Length < 4 || frame[0] != Address || Crc.Modbus(frame) != 0) return null;
            UpdateLiveValues();
            var body = frame[..^2];
            byte[] reply = frame[1] switch
            {
                3 or 4 => ReadRegisters(body),
                6 => WriteRegisters(body[2..4], [body[4], body[5]], body),
                16 => WriteRegisters(body[2..4], body[7..], body[..6]),
                0x2B => DeviceIdentification(body),
                0x51 => [Address, 0x51, .. Binary(body[2..])],
                _ => Exception(frame[1], 1)
            };
            reply = Crc.AppendModbus(reply);
            if (CorruptChecksums) reply[^1] ^= 0x5A;
            return reply;
        }
    }

    byte[] Exception(byte function, byte code) => [Address, (byte)(function | 0x80), code];

    static (int, int, int) RegisterKey(int register) => (register / 100, register % 100, 0);

    byte[] ReadRegisters(byte[] body)
    {
        // The quantity asked for is not checked: 0 gives an empty reply and any count is served as
        // long as the registers exist, whereas a Modbus server answers exception 3 to a quantity
        // outside 1 to 125.
        int start = BinaryPrimitives.ReadUInt16BigEndian(body.AsSpan(2)), count = BinaryPrimitives.ReadUInt16BigEndian(body.AsSpan(4));
        var values = new List<byte>();
        for (var r = start; r < start + count; r++)
        {
            if (!Parameters.TryGetValue(RegisterKey(r), out var p)) return Exception(body[1], 2);
            values.Add((byte)(p.Value >> 8));
            values.Add((byte)p.Value);
        }
        return [Address, body[1], (byte)values.Count, .. values];
    }

    byte[] WriteRegisters(byte[] startBytes, byte[] data, byte[] echo)
    {
        var start = BinaryPrimitives.ReadUInt16BigEndian(startBytes);
        // For function 16 the quantity and byte count fields are not looked at, and the data
        // length alone sets how many registers are written, whereas Modbus answers exception 3
        // when the byte count is not twice the quantity or the quantity is outside 1 to 123.
        for (var i = 0; i < data.Length / 2; i++)
        {
            if (!Parameters.TryGetValue(RegisterKey(start + i), out var p)) return Exception(echo[1], 2);
            var value = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2 * i));
            if (p.ReadOnly || value < p.Min || value > p.Max) return Exception(echo[1], 3);
        }
        for (var i = 0; i < data.Length / 2; i++)
            Parameters[RegisterKey(start + i)].Value = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2 * i));
        return echo;
    }

    byte[] DeviceIdentification(byte[] body)
    {
        string[] objects = ["SIM", "G3", "1.0"];
        var bytes = objects.SelectMany((o, i) => new byte[] { (byte)i, (byte)o.Length }.Concat(Encoding.ASCII.GetBytes(o)));
        // The MEI type, read code and object id in the request are not looked at, so the three
        // basic objects always come back, whereas under Modbus read code 4 asks for the one named
        // object only.
        return [Address, 0x2B, 0x0E, body[3], 0x01, 0x00, 0x00, (byte)objects.Length, .. bytes];
    }
    #endregion

    #region Optibus binary
    /// <summary>Answers one Optibus binary message (length, target, source, transaction id, answer limit, metadata, payload).</summary>
    byte[] Binary(byte[] message)
    {
        var r = new BeReader(message);
        r.U16();
        var target = r.U8();
        if (target is Wire.SchemeSlot or Wire.SchemeOptiFlow) r.U8();
        r.U8(); // source scheme
        var txId = r.U8();
        var maxResponse = r.U16();
        while (r.U8() != 0) { } // metadata up to the terminator
        var payload = Payload(r, maxResponse);
        var body = new List<byte> { 0, 0, Wire.SchemeSelf, Wire.SchemeSelf, txId, 0, 0, 0 };
        body.AddRange(payload);
        body[0] = (byte)(body.Count >> 8);
        body[1] = (byte)body.Count;
        return [.. body];
    }

    byte[] Payload(BeReader r, int maxResponse)
    {
        var command = r.U8();
        var answer = (byte)(command | 0x80);
        switch (command)
        {
            case 0x00:
                var size = r.U16();
                return [answer, .. Be16(size), .. r.Bytes(size)];
            case 0x01:
                var count = r.U8();
                var attributes = r.Bytes(count);
                var result = new List<byte> { answer, 0x30, 0x00, 0x00, 0x01, count };
                foreach (var a in attributes) result.AddRange([a, .. String16(Identity(a))]);
                return [.. result];
            case 0x02: // port information: RS-485 port 0, 512-byte receive buffer, timeouts
                return r.U8() == 0 ? [answer, 0, 1, 0, .. Be16(512), .. Be16(500), .. Be16(2000)] : [answer, 1];
            case 0x03:
                Winked = true;
                return [answer, 1];
            case 0x10 or 0x11:
                return [answer, .. ReadObjects(r, command == 0x11)];
            case 0x12:
                return [answer, .. WriteObjects(r)];
            case 0x13:
                return [answer, .. ObjectInfo(r)];
            case 0x14:
                return [answer, .. Traverse(r)];
            case 0x20:
                return [answer, .. FileOpen(r)];
            case 0x21:
                return [answer, FileClose(r)];
            case 0x22:
                return [answer, .. FileRead(r, maxResponse)];
            case 0x23:
                return [answer, FileWrite(r)];
            case 0x26:
                var path = Encoding.UTF8.GetString(r.Bytes(r.U16()));
                return [answer, Files.Remove(path) ? Wire.FileOk : Wire.FileDoesNotExist];
            case 0x30:
                Resets++;
                TripCode = 0;
                return [answer, 0];
            case 0x31:
                return [answer, .. Action(r)];
            case 0x32:
                return [answer, .. Status(r)];
            default:
                return [0xFE, Wire.ErrorCommandNotSupported];
        }
    }

    string Identity(byte attribute) => attribute switch
    {
        Wire.IdentitySoftwareVersion => SoftwareVersion,
        Wire.IdentityPowerstageSoftwareVersion => PowerstageSoftwareVersion,
        Wire.IdentityModelName => "SIM-G3-0075",
        _ => "SIM-" + attribute
    };

    (int, int, int) ReadId(BeReader r, byte objectId) => objectId switch
    {
        1 => (r.U8(), r.U8(), 0),
        2 => (r.U8(), r.U8(), r.U8()),
        3 => RegisterKey(r.U16()),
        _ => RegisterKey(r.U16()) is var (g, p, _) ? (g, p, r.U16()) : default
    };

    byte[] ReadObjects(BeReader r, bool extended)
    {
        var objectId = r.U8();
        var count = r.U8();
        var result = new List<byte> { count };
        for (var i = 0; i < count; i++)
        {
            if (!Parameters.TryGetValue(ReadId(r, objectId), out var p)) { result.Add(Wire.ValueDoesNotExist); continue; }
            result.AddRange([Wire.ValueOk, Wire.Int32, .. Be32(p.Value)]);
            if (extended) result.AddRange([(byte)p.Precision, (byte)p.Units]);
        }
        return [.. result];
    }

    byte[] WriteObjects(BeReader r)
    {
        var objectId = r.U8();
        var count = r.U8();
        var statuses = new List<byte> { count };
        for (var i = 0; i < count; i++)
        {
            var key = ReadId(r, objectId);
            var type = r.U8();
            var precision = r.U8();
            long value = type switch
            {
                Wire.Bool or Wire.UInt8 => r.U8(),
                Wire.Int8 => (sbyte)r.U8(),
                Wire.Int16 => (short)r.U16(),
                Wire.UInt16 => r.U16(),
                Wire.Int32 => (int)r.U32(),
                Wire.UInt32 => r.U32(),
                Wire.Int64 or Wire.UInt64 => (long)((ulong)r.U32() << 32 | r.U32()),
                _ => long.MinValue
            };
            if (type == Wire.String) r.Bytes(r.U16());
            if (!Parameters.TryGetValue(key, out var p)) { statuses.Add(Wire.ValueDoesNotExist); continue; }
            if (p.ReadOnly) { statuses.Add(Wire.ValueReadOnly); continue; }
            for (; precision < p.Precision; precision++) value *= 10;
            for (; precision > p.Precision; precision--) value /= 10;
            if (value < p.Min || value > p.Max) { statuses.Add(Wire.ValueOutOfRange); continue; }
            p.Value = (int)value;
            if (key == (14, 4, 0) && value == 1) Capture();
            statuses.Add(Wire.ValueOk);
        }
        return [.. statuses];
    }

    byte[] ObjectInfo(BeReader r)
    {
        var objectId = r.U8();
        r.U8(); // requested item
        var key = ReadId(r, objectId);
        return Parameters.ContainsKey(key) ? Info(key) : [Wire.ValueDoesNotExist];
    }

    /// <summary>Next/previous parameter or group, first/last in a group; the ends wrap round. Only the menus (groups up to 255) are walked: an option's settings are reached by unique id.</summary>
    byte[] Traverse(BeReader r)
    {
        var objectId = r.U8();
        var mode = r.U8();
        r.U8(); // option
        var (group, parameter, _) = ReadId(r, objectId);
        var keys = Parameters.Keys.Where(k => k.Group <= 255).ToList();
        var groups = keys.Select(k => k.Group).Distinct().ToList();
        (int, int, int)? found = mode switch
        {
            0 => keys.FirstOrDefault(k => (k.Group, k.Parameter).CompareTo((group, parameter)) > 0, keys[0]),
            2 => keys.LastOrDefault(k => (k.Group, k.Parameter).CompareTo((group, parameter)) < 0, keys[^1]),
            1 => keys.First(k => k.Group == groups.FirstOrDefault(g => g > group, groups[0])),
            3 => keys.First(k => k.Group == groups.LastOrDefault(g => g < group, groups[^1])),
            4 => keys.Where(k => k.Group == group).Select(k => ((int, int, int)?)k).FirstOrDefault(),
            5 => keys.Where(k => k.Group == group).Select(k => ((int, int, int)?)k).LastOrDefault(),
            _ => null
        };
        return found is { } f ? [Wire.ValueOk, 1, (byte)f.Item1, (byte)f.Item2] : [Wire.ValueDoesNotExist];
    }

    byte[] Action(BeReader r)
    {
        var type = r.U8();
        if (type == 3) return [type, (byte)Program(r.U8())];
        var set = type is 0 or 1 or 2 ? r.U8() : 0;
        foreach (var p in Parameters.Values.Where(p => !p.ReadOnly))
        {
            switch (type)
            {
                case 0: p.Value = set == 0 ? p.FactoryDefault : p.UserDefault; break;
                case 1 when set == 1: p.UserDefault = p.Value; break;
                case 2 when set == 1: p.UserDefault = p.FactoryDefault; break;
            }
        }
        return [type, 0];
    }
    #endregion

    #region files
    byte[] FileOpen(BeReader r)
    {
        var operation = r.U8();
        r.U16();
        var path = Encoding.UTF8.GetString(r.Bytes(r.U16()));
        if (operation == 0 && path == "/scope/info") Files[path] = ScopeHeader(0);
        if (operation == 0 && path == "/model/info") Files[path] = ModelInfo();
        if (operation == 0 && !Files.ContainsKey(path)) return [Wire.FileDoesNotExist, 0, 0];
        var handle = _nextHandle++;
        _handles[handle] = new OpenFile(path, operation != 0);
        return [Wire.FileOk, .. Be16(handle)];
    }

    byte[] FileRead(BeReader r, int maxResponse)
    {
        var handle = r.U16();
        var wanted = r.U16();
        if (!_handles.TryGetValue(handle, out var file) || file.Write) return [Wire.FileInvalidHandle];
        // The process data is a stream: every read gives its present values.
        if (file.Path == ProcessDataPath) { var snapshot = ProcessDataSnapshot(); file.Data.AddRange(snapshot); return [Wire.FileOk, .. Be16(snapshot.Length), .. snapshot]; }
        // A continuous run's file gains a sample at each read and ends only once the scope is disarmed.
        var run = file.Path == "/scope/data" && Parameters[(14, 3, 0)].Value == 1;
        if (run) AddRunSample();
        var content = Files[file.Path];
        var n = Math.Min(Math.Min(wanted, maxResponse - 64), content.Length - file.Position);
        var chunk = content.AsSpan(file.Position, n).ToArray();
        file.Position += n;
        file.Data.AddRange(chunk);
        return [file.Position >= content.Length && !(run && Parameters[(14, 4, 0)].Value == 1) ? Wire.FileOkEof : Wire.FileOk, .. Be16(n), .. chunk];
    }

    byte FileWrite(BeReader r)
    {
        var handle = r.U16();
        var data = r.Bytes(r.U16());
        if (!_handles.TryGetValue(handle, out var file) || !file.Write) return Wire.FileInvalidHandle;
        file.Data.AddRange(data);
        return Wire.FileOk;
    }

    /// <summary>Closing checks the CRC-32 of what went through the handle; a written file is kept only when it matches.</summary>
    byte FileClose(BeReader r)
    {
        var handle = r.U16();
        var crc = r.U32();
        if (!_handles.Remove(handle, out var file)) return Wire.FileInvalidHandle;
        if (Crc.Crc32(file.Data.ToArray()) != crc) return Wire.FileCrcError;
        if (file.Write)
        {
            Files[file.Path] = [.. file.Data];
            if (file.Path == "/scope/config") Parameters[(14, 3, 0)].Value = file.Data.Count > 8 ? file.Data[12] : 0;
        }
        return Wire.FileOk;
    }
    #endregion

    #region scope
    const int ScopeSamples = 32;

    /// <summary>Channels named in /scope/config as 100 * group + parameter.</summary>
    int[] ScopeChannels()
    {
        if (!Files.TryGetValue("/scope/config", out var config) || config.Length < 32) return [];
        return Enumerable.Range(0, config[28]).Select(i => (int)BitConverter.ToUInt16(config, 32 + 2 * i)).ToArray();
    }

    /// <summary>Arming triggers at once: the buffer fills as the channel values rise to their present values, then the scope disarms.
    /// In continuous capture mode (P14-03) arming starts a run instead: /scope/data holds the header, then gains a sample at each read.</summary>
    void Capture()
    {
        UpdateLiveValues();
        var channels = ScopeChannels();
        if (Parameters[(14, 3, 0)].Value == 1) { Files["/scope/data"] = ScopeHeader(0); _runSamples = 0; return; }
        var data = new List<byte>(ScopeHeader(ScopeSamples));
        for (var k = 0; k < ScopeSamples; k++)
            foreach (var c in channels)
            {
                var value = Parameters.TryGetValue((c / 100, c % 100, 0), out var p) ? p.Value * Math.Min(k, 8) / 8 : 0;
                data.AddRange(BitConverter.GetBytes(value));
            }
        Files["/scope/data"] = [.. data];
        Parameters[(14, 4, 0)].Value = 0;
    }

    int _runSamples;

    /// <summary>One sample of a continuous run: the drive's time in ms at the configured sample period, then each channel's present value.</summary>
    void AddRunSample()
    {
        var period = BitConverter.ToUInt32(Files.GetValueOrDefault("/scope/config") ?? new byte[32], 8);
        var sample = new List<byte>(BitConverter.GetBytes((uint)(_runSamples++ * period / 1000)));
        foreach (var c in ScopeChannels()) sample.AddRange(BitConverter.GetBytes(Parameters.TryGetValue((c / 100, c % 100, 0), out var p) ? p.Value : 0));
        Files["/scope/data"] = [.. Files["/scope/data"], .. sample];
    }

    /// <summary>Scheme 0 scope header, little-endian: 17 words, then 8 bytes for each channel.</summary>
    byte[] ScopeHeader(int samples)
    {
        var channels = ScopeChannels();
        var config = Files.GetValueOrDefault("/scope/config") ?? new byte[32];
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write("SCO\0"u8);
        w.Write((uint)(68 + 8 * channels.Length));
        w.Write(0u);
        w.Write((ushort)0x3000); w.Write((byte)0); w.Write((byte)1);
        w.Write(0u);
        w.Write(0x12345678u); w.Write(0u);
        w.Write((byte)0); w.Write((byte)channels.Length); w.Write((byte)channels.Length); w.Write((byte)4);
        w.Write(config[12]); w.Write((byte)0); w.Write((ushort)0);
        w.Write(BitConverter.ToUInt32(config, 8));
        w.Write((uint)ScopeSamples); w.Write((uint)samples); w.Write(0u);
        w.Write(BitConverter.ToUInt16(config, 14)); w.Write(config[16]); w.Write(config[17]);
        w.Write(BitConverter.ToInt32(config, 20) * 10);
        w.Write(BitConverter.ToUInt16(config, 18)); w.Write(config[24]); w.Write(config[25]);
        w.Write(0u);
        foreach (var c in channels)
        {
            var p = Parameters.GetValueOrDefault((c / 100, c % 100, 0));
            w.Write((uint)c); w.Write((byte)(p?.Precision ?? 0)); w.Write((byte)(p?.Units ?? 0)); w.Write((byte)1); w.Write((byte)0);
        }
        return ms.ToArray();
    }
    #endregion

    static byte[] Be16(int v) => [(byte)(v >> 8), (byte)v];
    static byte[] Be32(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
    static byte[] String16(string s) { var b = Encoding.UTF8.GetBytes(s); return [.. Be16(b.Length), .. b]; }

    sealed class BeReader(byte[] data)
    {
        int _at;
        public byte U8() => _at < data.Length ? data[_at++] : (byte)0;
        public ushort U16() => (ushort)((U8() << 8) | U8());
        public uint U32() => ((uint)U16() << 16) | U16();
        public byte[] Bytes(int n) { var b = data.Skip(_at).Take(n).ToArray(); _at += n; return b; }
    }
}
