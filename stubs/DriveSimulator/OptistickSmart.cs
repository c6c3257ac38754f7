// Stand-in for an Optistick Smart: the classic stick's memory plus its own commands (version and features, remote lock, Bluetooth pairing code).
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
                return (command, [3, .. Word(110), .. Word(1), .. Word(100), .. Word(0xBEEF)]);
            case (0xE9, 0x05):
                IsLocked = data[1] != 1;
                Status = SmartStatus;
                return (command, [5, SmartStatus]);
            case (0xE9, 0x06):
                return (command, [6, 1, .. Word(110), .. Word(1), .. Word(100), .. Word(0xBEEF), .. Word(version), .. Word(1), .. Word(Svn), .. serial, 0, 0, 0, 0, 0, 0, 0, 7]);
            case (0xD5, _):
                PairingCode = ((data[1] << 8) | data[2]) * 10000 + ((data[3] << 8) | data[4]);
                return (command, [.. data[..5]]);
            case (0xE0 or 0xE1 or 0xE2, _):
                return (command, [data[0], .. new byte[16]]);
            default:
                return base.Execute(command, data);
        }
    }
}
