// Stand-in for a drive: the Gen2 drive's I/O firmware programming and a remote display (OptiPort) in its boot loader, both taking image records.
using System.Text;

namespace DriveSimulator;

/// <summary>
/// Programming: writing 0x8000 (I/O) to P0-00 sub 255, or 1 or 2 to P6-01, puts the drive's boot
/// loader in charge of its line; a reset then starts the image written.
/// </summary>
public sealed partial class Gen2Drive
{
    public BootLoader Io { get; } = new(5, 0, 312);
    public int IoVersion => Io.Version;
    public bool Programming => Io.Active;

    void EnterProgramming(bool io)
    {
        if (io) Io.Start([.. Word(DriveCode), .. Word(0), .. Word(0), .. Word(0), .. Word(ReadOnly[30]), .. Word(SerialMax), .. Word(SerialMin), .. Word(SerialTail)]);
    }

    void Restart() => Io.Restart();

    static byte[]? TakeRecord(List<byte> buffer) => BootLoader.TakeRecord(buffer);

    byte[]? AnswerRecord(byte[] record)
    {
        lock (this) return Io.Answer(record);
    }
}

/// <summary>
/// A Gen2 boot loader. It takes records ':' + count + 24-bit address + type + data + checksum
/// (no CR): type 02 asks for the boot id record, 09 saves the settings, 00 writes image bytes, 01
/// ends the image. Each record is acknowledged with its first eleven characters and its checksum.
/// The image's first word is its version in hundredths, taken on restart.
/// </summary>
public sealed class BootLoader(int processor, int deviceId, int version)
{
    public int Version { get; private set; } = version;
    public bool Active { get; private set; }
    readonly byte[] _image = new byte[256];
    byte[] _identity = new byte[16];
    bool _complete;

    /// <param name="identity">Drive code, reserved word, version, revision and serial number words as the boot id record carries them; the version is filled in.</param>
    public void Start(byte[] identity)
    {
        _identity = identity;
        Active = true;
        _complete = false;
        Array.Clear(_image);
    }

    /// <summary>Starts the image written, if it was ended.</summary>
    public void Restart()
    {
        if (Active && _complete) Version = (_image[0] << 8) | _image[1];
        Active = false;
    }

    /// <summary>Takes one record; its length follows from its byte count.</summary>
    public static byte[]? TakeRecord(List<byte> buffer)
    {
        if (buffer.Count < 3) return null;
        // A ':' that no byte count follows is not a record (e.g. a Modbus frame to address 58).
        if (!int.TryParse(Encoding.ASCII.GetString([buffer[1], buffer[2]]), System.Globalization.NumberStyles.HexNumber, null, out var count)) { buffer.RemoveAt(0); return null; }
        var length = 13 + 2 * count;
        if (buffer.Count < length) return null;
        var record = buffer.GetRange(0, length).ToArray();
        buffer.RemoveRange(0, length);
        return record;
    }

    public byte[]? Answer(byte[] record)
    {
        var bytes = Convert.FromHexString(Encoding.ASCII.GetString(record, 1, record.Length - 1));
        if (!Active || bytes.Aggregate(0, (s, b) => s + b) % 256 != 0) return null;
        var address = (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        switch (bytes[4])
        {
            case 0x00:
                Array.Copy(bytes, 5, _image, address, bytes[0]);
                break;
            case 0x01:
                _complete = true;
                break;
            case 0x02:
                return BootIdRecord();
        }
        return [.. record[..11], .. record[^2..]];
    }

    /// <summary>Processor, device, drive code, version, serial number (three parts and sub part) and boot loader version.</summary>
    byte[] BootIdRecord()
    {
        var identity = (byte[])_identity.Clone();
        identity[4] = (byte)(Version >> 8);
        identity[5] = (byte)Version;
        byte[] data = [0x18, 0, 0, 0, 0x02, (byte)processor, (byte)deviceId, .. identity, 0, 0, 0, 0, 0, 100];
        return Encoding.ASCII.GetBytes(":" + Convert.ToHexString(data) + ((byte)-data.Sum(b => b)).ToString("X2"));
    }
}

/// <summary>A remote display (OptiPort, device 17) held in its boot loader on its own line, as for a firmware update.</summary>
public sealed class RemoteDisplay
{
    public BootLoader Loader { get; } = new(2, 17, 100);

    public RemoteDisplay() => Loader.Start(new byte[16]);

    public byte[]? Answer(byte[] record)
    {
        lock (this)
        {
            var reply = Loader.Answer(record);
            // The end of the image restarts the display into it.
            if (record.Length == 13 && record[9] == '0' && record[10] == '1') Loader.Restart();
            return reply;
        }
    }
}
