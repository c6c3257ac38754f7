// Stand-in for an Optistick Smart: the classic stick's memory plus its own commands (version and features, remote lock, Bluetooth pairing code, name).
using System.Text;

namespace DriveSimulator;

/// <summary>
/// An Optistick Smart. Its status byte reads 6 while it is locked and 2 once unlocked; every
/// answer over Bluetooth carries that status after the frame.
/// </summary>
public sealed class OptistickSmart(decimal version = 2.80m, ulong serialNumber = 2233445566) : Optistick(version, serialNumber)
{
    const byte StatusLocked = 6, StatusUnlocked = 2;
    public const int Svn = 280;

    public bool IsLocked { get; private set; } = true;
    public int PairingCode { get; private set; } = 123456;
    public byte SmartStatus => IsLocked ? StatusLocked : StatusUnlocked;
    /// <summary>The name it advertises, at most 20 characters.</summary>
    public string Name { get; private set; } = "Optistick Smart";
    /// <summary>Its boot loader's version (× 100), revision, svn and checksum.</summary>
    public (int Version, int Revision, int Svn, int Checksum) BootLoader { get; } = (110, 1, 100, 0xBEEF);
    /// <summary>Its enabled features: bit 0 security, bit 1 parameter set erase, bit 2 drive firmware upgrade.</summary>
    public ulong Features { get; set; } = 7;

    protected override (byte Command, byte[] Data)? Execute(byte command, byte[] data)
    {
        Status = SmartStatus;
        var version = (int)(Version * 100);
        byte[] serial = [.. BitConverter.GetBytes(SerialNumber).Reverse()];
        switch (command, data.Length > 0 ? data[0] : -1)
        {
            case (0xE9, 0x02):
                return (command, [2, .. Word(version), .. Word(1), .. Word(Svn), .. serial, SmartStatus]);
            case (0xE9, 0x03):
                return (command, [3, .. BootLoaderWords()]);
            case (0xE9, 0x05):
                IsLocked = data[1] != 1;
                Status = SmartStatus;
                return (command, [5, SmartStatus]);
            case (0xE9, 0x06):
                return (command, [6, 1, .. BootLoaderWords(), .. Word(version), .. Word(1), .. Word(Svn), .. serial, .. BitConverter.GetBytes(Features).Reverse()]);
            case (0xD5, _):
                PairingCode = ((data[1] << 8) | data[2]) * 10000 + ((data[3] << 8) | data[4]);
                return (command, [.. data[..5]]);
            case (0xE0 or 0xE1 or 0xE2, _):
                return (command, [data[0], .. (Blocks.GetValueOrDefault((command, data[0])) ?? new int[8]).SelectMany(Word)]);
            case (0xF8, _):
                if (data[0] == 1) Name = Encoding.ASCII.GetString(data, 1, 20).TrimEnd('\0');
                return (command, [data[0], .. Encoding.ASCII.GetBytes(Name.PadRight(20, '\0'))]);
            default:
                return base.Execute(command, data);
        }
    }

    byte[] BootLoaderWords() => [.. Word(BootLoader.Version), .. Word(BootLoader.Revision), .. Word(BootLoader.Svn), .. Word(BootLoader.Checksum)];
}
