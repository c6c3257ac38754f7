// Stand-in for a drive: a Gen2 (P2 family) drive answering Optibus ASCII requests from its own state.
using System.Text;

namespace DriveSimulator;

/// <summary>
/// A Gen2 drive of the P2 family. Requests are '(' + address + command + data + checksum + CR in
/// ASCII hex; answers start with ')'. Its parameter set is 38 blocks of 8 words (256 parameter
/// words, visibility, name, checksum), with user defaults 100 blocks above.
/// </summary>
public sealed partial class Gen2Drive
{
    public const int ParameterCount = 256, SetWords = 304, NameWord = 280;
    /// <summary>Error codes sent in an FF answer.</summary>
    public const byte ErrorParameterIndexOverLimit = 0x03, ErrorCommandNotSupported = 0x04, ErrorValueOutOfRange = 0x06, ErrorReadOnly = 0x07;

    public Gen2Drive(int address = 1, ushort driveCode = 0x1000)
    {
        Address = address;
        DriveCode = driveCode;
        FactoryDefaults();
        SetName("Stand-in P2");
        ReadOnly[17] = 0;        // P0-17: default parameter index
        ReadOnly[30] = 12;       // P0-30 with its limits: the serial number 12-3456-78-...
        SerialMax = 3456; SerialMin = 78; SerialTail = 0x0102;
        Plc[0] = 0x50; Plc[1] = 0x4C; Plc[2] = 0x43; Plc[3] = 0x01;
        PlcUpdateCounter = 1;
    }

    public int Address { get; }
    public ushort DriveCode { get; }
    public int[] Set { get; } = new int[SetWords];
    public int[] UserDefaults { get; } = new int[SetWords];
    public int[] ReadOnly { get; } = new int[256];
    public int SerialMax, SerialMin, SerialTail;
    public byte[] Plc { get; } = new byte[128 * 16];
    public int PlcUpdateCounter { get; private set; }
    public bool Running { get; private set; }
    public int TripCode { get; set; }
    public int SpeedReference { get; private set; }
    public int DisplayIndex { get; private set; } = -1;
    public int ControlWord { get; private set; }
    /// <summary>Line noise: while set, every answer goes out with a wrong checksum.</summary>
    public bool CorruptChecksums { get; set; }

    public string Name => Encoding.ASCII.GetString(Set[NameWord..(NameWord + 16)].SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray()).TrimEnd('\0', ' ');

    public void SetName(string name)
    {
        var bytes = Encoding.ASCII.GetBytes(name.PadRight(32, '\0')[..32]);
        for (var i = 0; i < 16; i++) Set[NameWord + i] = (bytes[2 * i] << 8) | bytes[2 * i + 1];
    }

    /// <summary>Parameter words n = (group - 1) * 50 + (parameter - 1), groups 1 to 6.</summary>
    static int WordOf(int group, int parameter) => (group - 1) * 50 + parameter - 1;
    static int MaxOf(int word) => word % 50 == 0 ? 5000 : 1000;

    void FactoryDefaults()
    {
        for (var i = 0; i < ParameterCount; i++) Set[i] = (i * 7) % 100;
        Set[0] = 500;  // P1-01 maximum speed
    }

    #region framing
    static readonly byte[] RequestFlags = "(*$&+<"u8.ToArray();

    /// <summary>Takes one request (start flag to CR) from the line; sync frames ('#', 'z') are skipped.</summary>
    public static byte[]? TakeFrame(List<byte> buffer)
    {
        while (true)
        {
            if (buffer.Count > 0 && buffer[0] == ':') return TakeRecord(buffer);
            var end = buffer.IndexOf(13);
            if (end < 0) return null;
            var start = buffer.FindLastIndex(end, b => RequestFlags.Contains(b) || b == '#' || b == 'z');
            var frame = start < 0 ? null : buffer.GetRange(start, end - start + 1).ToArray();
            buffer.RemoveRange(0, end + 1);
            if (frame != null && RequestFlags.Contains(frame[0])) return frame;
        }
    }

    static byte Checksum(byte[] bytes, int start, int count)
    {
        byte sum = 0;
        for (var i = start; i < start + count; i++) sum += bytes[i];
        return (byte)~sum;
    }

    static byte ReplyFlag(byte request) => request switch
    {
        (byte)'*' or (byte)'$' => (byte)'%',
        (byte)'&' => (byte)'\'',
        (byte)'+' or (byte)'<' => (byte)',',
        _ => (byte)')'
    };
    #endregion

    /// <summary>The drive's answer to one request frame, or null when it stays silent.</summary>
    public byte[]? Answer(byte[] frame)
    {
        if (frame[0] == ':') return AnswerRecord(frame);
        lock (this)
        {
            if (frame.Length < 8 || frame[^1] != 13) return null;
            var text = Encoding.ASCII.GetString(frame, 1, frame.Length - 4);
            if (!IsHex(text) || !IsHex(Encoding.ASCII.GetString(frame, frame.Length - 3, 2))) return null;
            // A request with a wrong checksum is noise: the drive does not answer it.
            if (Convert.ToByte(Encoding.ASCII.GetString(frame, frame.Length - 3, 2), 16) != Checksum(frame, 1, frame.Length - 4))
                return null;
            var address = Convert.ToInt32(text[..2], 16);
            if (address != Address) return null;
            var command = Convert.ToByte(text[2..4], 16);
            var data = text[4..];
            var answer = Execute(command, data, out var replyCommand);
            return Build(ReplyFlag(frame[0]), replyCommand, answer);
        }
    }

    static bool IsHex(string s) => s.Length % 2 == 0 && s.All(Uri.IsHexDigit);

    byte[] Build(byte flag, byte command, IEnumerable<byte> data)
    {
        var sb = new StringBuilder().Append((char)flag).Append(Address.ToString("X2")).Append(command.ToString("X2"));
        foreach (var b in data) sb.Append(b.ToString("X2"));
        var bytes = Encoding.ASCII.GetBytes(sb.ToString());
        var sum = Checksum(bytes, 1, bytes.Length - 1);
        if (CorruptChecksums) sum ^= 0x5A;
        return [.. bytes, .. Encoding.ASCII.GetBytes(sum.ToString("X2")), 13];
    }

    static byte[] Hex(string s) => Convert.FromHexString(s);
    static IEnumerable<byte> Word(int v) => [(byte)(v >> 8), (byte)v];

    byte[] Error(byte code, out byte replyCommand)
    {
        replyCommand = 0xFF;
        return [code, .. Word(MaxOf(0) * 3)];
    }

    byte[] Execute(byte command, string data, out byte reply)
    {
        reply = command;
        var d = command is 0x2A or 0x29 ? Hex(data[..2]) : Hex(data);
        switch (command)
        {
            case 0x00: // handshake: device number and random number echoed, then the drive code
                return [d[0], d[1], d[2], .. Word(DriveCode)];
            case 0x01:
                if (TripCode != 0) return Error(ErrorReadOnly, out reply);
                Running = true;
                return [];
            case 0x02:
                Running = false;
                return [];
            case 0x03:
                TripCode = 0;
                Restart();
                return [];
            case 0x04:
                Array.Copy(UserDefaults, Set, ParameterCount);
                return [];
            case 0x07:
                return ReadParameter(d[0], d[1], d[2], out reply);
            case 0x08:
                return WriteParameter(d[0], d[1], d[2], (d[3] << 8) | d[4], out reply);
            case 0x0A:
                SpeedReference = (d[0] << 8) | d[1];
                return [.. Word(SpeedReference)];
            case 0x0B:
                DisplayIndex = d[0];
                return [d[0]];
            case 0x0F: // control 1 asks whether the read-only values are ready; control 0 reads 8 of them
                return d[0] == 1 ? [0, d[1], .. new byte[16]] : [0, d[1], .. Enumerable.Range(d[1] * 8, 8).SelectMany(i => Word(ReadOnly[i % 256]))];
            case 0x20:
                return [.. Word(0x0203), .. Word(DriveCode), .. Word(IoVersion), .. Word(0x1234), .. Word(305), .. Word(0x4321), 1, .. Word(75)];
            case 0x21:
                return [(byte)Status, (byte)TripCode, 0x05, .. Word(Running ? 1 : 0), 0, 0, .. Word(Set[0]), .. Word(50), .. Word(0), .. Word(MotorSpeed), 0];
            case 0x23:
                return [.. Word(MotorSpeed / 10), .. Word(MotorSpeed), 0, 2, .. Word(MotorSpeed / 4), .. Word(540), 35, 0, .. Word(0), .. Word(0)];
            case 0x27:
                return [d[0], .. Block(d[0]).SelectMany(Word)];
            case 0x28:
                WriteBlock(d[0], Enumerable.Range(0, 8).Select(i => (d[1 + 2 * i] << 8) | d[2 + 2 * i]).ToArray());
                return [d[0]];
            case 0x29:
                return [d[0], .. Plc.AsSpan(d[0] * 16, 16).ToArray()];
            case 0x2A:
                if (d[0] == 255) Array.Clear(Plc);
                else Array.Copy(Hex(data[2..34]), 0, Plc, d[0] * 16, 16);
                PlcUpdateCounter++;
                return [d[0]];
            case 0x2B:
                FactoryDefaults();
                return [];
            case 0x2C:
                return [d[0], .. Traverse(d[0], d[1], d[2]), 0];
            case 0x2D:
                return Scope.Transfer(this, d);
            case 0x2E: // PLC information: no user parameters, lock, update counter, languages, user id
                return d[0] == 0
                    ? [d[0], d[1], .. Word(0), 0, (byte)PlcUpdateCounter, .. Word(0), .. Word(1), .. Word(0), .. Word(PlcUsed ? 1 : 0)]
                    : [d[0], d[1], .. new byte[12]];
            default:
                return Error(ErrorCommandNotSupported, out reply);
        }
    }

    bool PlcUsed => Plc.Any(b => b != 0);

    /// <summary>The enable input is open: a stopped drive then reports inhibit.</summary>
    public bool Inhibited { get; set; }

    /// <summary>Drive status byte: 0 stopped, 1 running, 9 tripped, 10 inhibited.</summary>
    public int Status => TripCode != 0 ? 9 : Running ? 1 : Inhibited ? 10 : 0;

    /// <summary>The motor runs at the speed reference while the drive runs.</summary>
    public int MotorSpeed => Running && TripCode == 0 ? Math.Min(SpeedReference, Set[0] * 10) : 0;

    byte[] ReadParameter(int group, int parameter, int sub, out byte reply)
    {
        reply = 0x07;
        int value, max, min, boundaryDp = 0, symbol = 0;
        if (group == 0)
        {
            value = parameter == 0 ? ControlWord : ReadOnly[parameter];
            max = parameter == 30 ? SerialMax : 0xFFFF;
            min = parameter == 30 ? SerialMin : 0;
            if (parameter == 30) { boundaryDp = (SerialTail >> 8) << 4; symbol = SerialTail & 0xFF; }
        }
        else
        {
            var word = WordOf(group, parameter);
            if (parameter < 1 || word < 0 || word >= ParameterCount) return Error(ErrorParameterIndexOverLimit, out reply);
            value = Set[word]; max = MaxOf(word); min = 0; boundaryDp = 1;
        }
        return [(byte)group, (byte)parameter, (byte)sub, .. Word(value), .. Word(max), .. Word(min), (byte)boundaryDp, (byte)symbol];
    }

    byte[] WriteParameter(int group, int parameter, int sub, int value, out byte reply)
    {
        reply = 0x08;
        if (group == 0)
        {
            if (parameter != 0) return Error(ErrorReadOnly, out reply);
            if (sub == 255)
            {
                ControlWord = value;
                EnterProgramming((value & 0x8000) != 0);
                if (value == 0x1000) Array.Copy(Set, UserDefaults, SetWords);
                if (value == 0x2000) Array.Clear(UserDefaults);
            }
        }
        else
        {
            var word = WordOf(group, parameter);
            if (parameter < 1 || word < 0 || word >= ParameterCount) return Error(ErrorParameterIndexOverLimit, out reply);
            if (value > MaxOf(word)) return Error(ErrorValueOutOfRange, out reply);
            // P6-01 at 1 to 3 is the mode switch (I/O and power, I/O, power), not a setting.
            if (word == WordOf(6, 1) && value is >= 1 and <= 3) EnterProgramming(value <= 2);
            else Set[word] = value;
        }
        return [(byte)group, (byte)parameter, (byte)sub, .. Word(value)];
    }

    int[] Block(int index) => index switch
    {
        253 or 254 => Set[(NameWord + (index - 253) * 8)..(NameWord + (index - 252) * 8)],
        >= 100 and < 138 => UserDefaults[((index - 100) * 8)..((index - 99) * 8)],
        < 38 => Set[(index * 8)..((index + 1) * 8)],
        _ => new int[8]
    };

    void WriteBlock(int index, int[] words)
    {
        // Block 255 opens a set write (drive size and code); the others carry words in place.
        var at = index switch { 253 or 254 => NameWord + (index - 253) * 8, < 38 => index * 8, _ => -1 };
        if (at >= 0) Array.Copy(words, 0, Set, at, 8);
    }

    /// <summary>Next/previous parameter or group among groups 1 to 6, 50 parameters each.</summary>
    byte[] Traverse(int operation, int group, int parameter)
    {
        (group, parameter) = operation switch
        {
            1 => parameter < 50 ? (group, parameter + 1) : (group % 6 + 1, 1),
            2 => parameter > 1 ? (group, parameter - 1) : ((group + 4) % 6 + 1, 50),
            3 => (group, 1),
            4 => (group % 6 + 1, 1),
            5 => ((group + 4) % 6 + 1, 1),
            _ => (group, parameter)
        };
        return [(byte)group, (byte)parameter];
    }

    internal readonly Gen2Scope Scope = new();
}
