// Stand-in for an Optistick: the parameter and PLC copy stick, answering its Optibus ASCII commands (address 255) from its own memory.
using System.Text;

namespace DriveSimulator;

/// <summary>
/// An Optistick. Requests are '+' FF command data checksum CR in ASCII hex, answers start with ','.
/// Its memory holds blocks of eight words for each drive family (E: F1/F2, P: F3/F4, Eco: F9/FA;
/// user defaults from block 100) and a 2 kB PLC area read and written in 16-byte blocks.
/// It starts holding a P2 drive's parameter set.
/// </summary>
public class Optistick
{
    public const int Address = 255;

    public Optistick(decimal version = 2.15m, ulong serialNumber = 1234567890)
    {
        Version = version;
        SerialNumber = serialNumber;
        int[] info = [0x10, 3, 0x1000, 315, 0x1111, 120, 0x2222, 0x0100, 75, 0];
        var set = info.Concat(Enumerable.Range(0, 310).Select(i => i < 256 ? i % 100 : 0)).ToArray();
        for (var k = 0; k < set.Length / 8; k++) Blocks[(0xF3, k)] = set[(8 * k)..(8 * k + 8)];
    }

    public decimal Version { get; }
    public ulong SerialNumber { get; }
    /// <summary>The stick's status byte, reported with its version.</summary>
    public byte Status { get; set; }
    /// <summary>Blocks of eight words by (read command, index).</summary>
    public Dictionary<(int Command, int Index), int[]> Blocks { get; } = new();
    public byte[] Plc { get; } = new byte[2048];

    /// <summary>Takes one request from the line, as a drive does.</summary>
    public static byte[]? TakeFrame(List<byte> buffer) => Gen2Drive.TakeFrame(buffer);

    /// <summary>The drive behind the stick, on its drive link: it answers the requests that are not for the stick.</summary>
    public Func<byte[], byte[]?>? Drive { get; init; }

    /// <summary>The stick's answer to one request frame, or the answer of the drive behind it when the request is not for the stick.</summary>
    public byte[]? Answer(byte[] frame) => AnswerStick(frame) ?? Drive?.Invoke(frame);

    byte[]? AnswerStick(byte[] frame)
    {
        lock (this)
        {
            if (frame.Length < 8 || frame[^1] != 13) return null;
            var text = Encoding.ASCII.GetString(frame, 1, frame.Length - 4);
            if (text.Length % 2 != 0 || !text.All(Uri.IsHexDigit)) return null;
            if (Convert.ToByte(Encoding.ASCII.GetString(frame, frame.Length - 3, 2), 16) != Checksum(frame, 1, frame.Length - 4)) return null;
            var bytes = Convert.FromHexString(text);
            if (bytes[0] != Address) return null;
            var data = bytes[2..];
            var answer = Execute(bytes[1], data);
            return answer == null ? null : Build(answer.Value.Command, answer.Value.Data);
        }
    }

    protected virtual (byte Command, byte[] Data)? Execute(byte command, byte[] data)
    {
        switch (command)
        {
            case 0xF0:
                var version = (int)(Version * 100);
                return (command, [0, .. Word(version), .. Word(1), .. Word(0x1234), .. BitConverter.GetBytes(SerialNumber).Reverse(), Status, 0]);
            case 0xF1 or 0xF3 or 0xF9:
                var block = Blocks.GetValueOrDefault((command, data[0])) ?? new int[8];
                return (command, [data[0], .. block.SelectMany(Word)]);
            case 0xF2 or 0xF4 or 0xFA:
                Blocks[(command - 1, data[0])] = Enumerable.Range(0, 8).Select(i => (data[1 + 2 * i] << 8) | data[2 + 2 * i]).ToArray();
                return (command, [data[0]]);
            case 0xF5:
                return (command, [data[0], .. Plc.AsSpan(16 * data[0], 16).ToArray()]);
            case 0xF6:
                data.AsSpan(1, 16).CopyTo(Plc.AsSpan(16 * data[0]));
                return (command, [data[0]]);
            default:
                return (0xFF, [0x01, 0, 0]);
        }
    }

    protected static byte[] Word(int v) => [(byte)(v >> 8), (byte)v];

    static byte Checksum(byte[] bytes, int start, int count)
    {
        byte sum = 0;
        for (var i = start; i < start + count; i++) sum += bytes[i];
        return (byte)~sum;
    }

    byte[] Build(byte command, byte[] data)
    {
        var bytes = Encoding.ASCII.GetBytes("," + Address.ToString("X2") + command.ToString("X2") + Convert.ToHexString(data));
        return [.. bytes, .. Encoding.ASCII.GetBytes(Checksum(bytes, 1, bytes.Length - 1).ToString("X2")), 13];
    }
}
