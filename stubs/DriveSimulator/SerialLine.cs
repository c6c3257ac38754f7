// Stand-in for a drive: a serial line (pseudo-terminal) on which one drive answers the program's requests.
namespace DriveSimulator;

/// <summary>Reads requests from a pseudo-terminal, cuts them into frames and writes each answer back.</summary>
public sealed class SerialLine : IDisposable
{
    readonly Pty _pty = new();
    readonly Func<List<byte>, byte[]?> _takeFrame;
    readonly Func<byte[], byte[]?> _answer;
    readonly Thread _thread;
    volatile bool _stop;

    /// <param name="takeFrame">Removes one whole request from the buffer, or gives null while it is incomplete.</param>
    /// <param name="answer">The drive's answer to a request, or null when it stays silent.</param>
    public SerialLine(Func<List<byte>, byte[]?> takeFrame, Func<byte[], byte[]?> answer)
    {
        _takeFrame = takeFrame;
        _answer = answer;
        _thread = new Thread(Run) { IsBackground = true, Name = "pty " + _pty.PortName };
        _thread.Start();
    }

    public string PortName => _pty.PortName;

    void Run()
    {
        var buffer = new List<byte>();
        var last = DateTime.UtcNow;
        while (!_stop)
        {
            var data = _pty.Read(50);
            if (data.Length == 0)
            {
                // A part of a frame left after a long silence is line noise.
                if (buffer.Count > 0 && DateTime.UtcNow - last > TimeSpan.FromMilliseconds(200)) buffer.Clear();
                continue;
            }
            last = DateTime.UtcNow;
            buffer.AddRange(data);
            byte[]? frame;
            while ((frame = _takeFrame(buffer)) != null)
            {
                byte[]? reply;
                // A request the drive cannot make sense of goes unanswered, as on a real line.
                try { reply = _answer(frame); } catch { reply = null; }
                if (reply != null) _pty.Write(reply);
            }
        }
    }

    public void Dispose()
    {
        _stop = true;
        _thread.Join();
        _pty.Dispose();
    }
}
