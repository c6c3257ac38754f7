// Stand-in for a drive: the Gen2 drive's scope, which arms on a command, triggers on channel 1 and then holds a filled buffer.
namespace DriveSimulator;

/// <summary>
/// Scope of the Gen2 drive (command 2D). Sub-command 0 carries the settings and answers the live
/// channel values, 255 answers the settings and status, 1 to 4 read 64 blocks of 8 samples of a
/// channel once the trigger has fired.
/// </summary>
internal sealed class Gen2Scope
{
    public const int Samples = 64 * 8;
    const byte TriggerRequested = 1, TriggerStarted = 2, EventDetected = 4, TriggerDataReady = 8, DataValid = 128;

    byte[] _settings = new byte[17];
    byte _status;
    readonly int[][] _buffer = [new int[Samples], new int[Samples], new int[Samples], new int[Samples]];

    byte Command => _settings[0];
    int Level => (_settings[3] << 8) | _settings[4];
    byte Slope => _settings[2];
    byte Channel(int n) => _settings[10 + n];

    /// <summary>Live value of a channel source: 1 speed, 2 current, 3 DC bus, 4 temperature.</summary>
    static int Live(Gen2Drive drive, int source) => source switch
    {
        1 => drive.MotorSpeed,
        2 => drive.MotorSpeed / 10,
        3 => 540,
        4 => 35,
        _ => 0
    };

    public byte[] Transfer(Gen2Drive drive, byte[] d)
    {
        var sub = d[0];
        var sources = new[] { Channel(1), Channel(2), Channel(3), Channel(4) };
        if (sub == 0 && d.Length > 15)
        {
            var control = d[1..];
            sources = control[11..15];
            if (control[0] != 0)
            {
                // A non-zero scope command arms the trigger with these settings.
                _settings = [.. control, .. new byte[Math.Max(0, 17 - control.Length)]];
                _status = TriggerRequested;
            }
        }
        CheckTrigger(drive);
        switch (sub)
        {
            case 255:
                return [255, Command, _settings[1], Slope, .. Word(Level), _status, _settings[6], _settings[7], _settings[8],
                    _settings[9], _settings[10], Channel(1), Channel(2), Channel(3), Channel(4), _settings[5], 0];
            case >= 1 and <= 4 when (_status & TriggerDataReady) != 0:
                var index = d[1];
                return [sub, index, .. _buffer[sub - 1].Skip(index * 8).Take(8).SelectMany(Word)];
            default:
                return [0, _status, 2, .. Word(1500), .. sources.SelectMany(n => Word(Live(drive, n))), 0, 0, 0, 0, 1];
        }
    }

    /// <summary>An armed trigger fires when channel 1's source crosses the level on the set slope.</summary>
    void CheckTrigger(Gen2Drive drive)
    {
        if ((_status & TriggerRequested) == 0 || (_status & TriggerDataReady) != 0) return;
        var value = Live(drive, Channel(1));
        if (Slope == 0 ? value < Level : value > Level) return;
        // The buffer fills as the value rises from zero to the level reached at the trigger.
        for (var c = 0; c < 4; c++)
        {
            var live = Live(drive, Channel(c + 1));
            for (var k = 0; k < Samples; k++) _buffer[c][k] = live * Math.Min(k, 64) / 64;
        }
        _status = TriggerRequested | TriggerStarted | EventDetected | TriggerDataReady | DataValid;
    }

    static IEnumerable<byte> Word(int v) => [(byte)(v >> 8), (byte)v];
}
