// Stand-in for a drive: the Gen2 drive's I/O firmware programming (boot id record, settings save, image records, restart).
using System.Text;

namespace DriveSimulator;

/// <summary>
/// Programming: writing 0x8000 (I/O) to P0-00 sub 255, or 1 or 2 to P6-01, puts the drive in programming mode, where
/// it takes records ':' + count + 24-bit address + type + data + checksum (no CR): type 02 asks
/// for the boot id record, 09 saves the settings, 00 writes image bytes, 01 ends the image. Each
/// record is acknowledged with its first eleven characters and its checksum. A reset then starts
/// the new image, whose first word is its version in hundredths.
/// </summary>
public sealed partial class Gen2Drive
{
    public const int ProcessorType = 5, DeviceId = 0;
    public int IoVersion { get; private set; } = 312;
    public bool Programming { get; private set; }
    readonly byte[] _image = new byte[256];
    bool _imageComplete;

    void EnterProgramming(bool io)
    {
        if (!io) return;
        Programming = true;
        _imageComplete = false;
        Array.Clear(_image);
    }

    /// <summary>A reset in programming mode starts the image written, if it was ended.</summary>
    void Restart()
    {
        if (Programming && _imageComplete) IoVersion = (_image[0] << 8) | _image[1];
        Programming = false;
    }

    /// <summary>Takes one record; its length follows from its byte count.</summary>
    static byte[]? TakeRecord(List<byte> buffer)
    {
        if (buffer.Count < 3) return null;
        var length = 13 + 2 * Convert.ToInt32(Encoding.ASCII.GetString([buffer[1], buffer[2]]), 16);
        if (buffer.Count < length) return null;
        var record = buffer.GetRange(0, length).ToArray();
        buffer.RemoveRange(0, length);
        return record;
    }

    byte[]? AnswerRecord(byte[] record)
    {
        lock (this)
        {
            var bytes = Hex(Encoding.ASCII.GetString(record, 1, record.Length - 1));
            if (!Programming || bytes.Aggregate(0, (s, b) => s + b) % 256 != 0) return null;
            var address = (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
            switch (bytes[4])
            {
                case 0x00:
                    Array.Copy(bytes, 5, _image, address, bytes[0]);
                    break;
                case 0x01:
                    _imageComplete = true;
                    break;
                case 0x02:
                    return BootIdRecord();
            }
            return [.. record[..11], .. record[^2..]];
        }
    }

    /// <summary>Processor, device, drive code, version, serial number (three parts and sub part) and boot loader version.</summary>
    byte[] BootIdRecord()
    {
        byte[] data = [0x18, 0, 0, 0, 0x02, ProcessorType, DeviceId, .. Word(DriveCode), .. Word(0), .. Word(IoVersion), .. Word(0),
            .. Word(ReadOnly[30]), .. Word(SerialMax), .. Word(SerialMin), .. Word(SerialTail), .. Word(0), .. Word(0), .. Word(100)];
        var text = ":" + Convert.ToHexString(data);
        return Encoding.ASCII.GetBytes(text + ((byte)-data.Sum(b => b)).ToString("X2"));
    }
}
