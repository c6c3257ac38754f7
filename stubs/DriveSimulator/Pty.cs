// Stand-in for a drive: a pseudo-terminal whose slave end the program opens as its serial port; the stand-in answers on the master end.
using System.Runtime.InteropServices;

namespace DriveSimulator;

/// <summary>A pseudo-terminal pair; <see cref="PortName"/> is the path a serial port opens.</summary>
public sealed class Pty : IDisposable
{
    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int ptsname_r(int fd, byte[] buf, nint len);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] static extern int close(int fd);
    [DllImport("libc", SetLastError = true)] static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] static extern nint write(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, nuint nfds, int timeout);

    [StructLayout(LayoutKind.Sequential)] struct PollFd { public int fd; public short events; public short revents; }

    const int ORdWr = 2, ONoCtty = 0x100;
    readonly int _master, _slave;
    volatile bool _closed;

    public Pty()
    {
        _master = posix_openpt(ORdWr | ONoCtty);
        if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            throw new IOException("Cannot open a pseudo-terminal");
        var name = new byte[128];
        ptsname_r(_master, name, name.Length);
        PortName = System.Text.Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
        // The slave stays open here too, so the master never sees a hang-up between the
        // program's opening and closing of the port, and the line is raw from the start.
        _slave = open(PortName, ORdWr | ONoCtty);
        var termios = new byte[256];
        tcgetattr(_slave, termios);
        cfmakeraw(termios);
        tcsetattr(_slave, 0, termios);
    }

    public string PortName { get; }

    /// <summary>Bytes written by the program, or an empty array when none came within the wait.</summary>
    public byte[] Read(int waitMs)
    {
        var pfd = new PollFd { fd = _master, events = 1 };
        if (_closed || poll(ref pfd, 1, waitMs) <= 0 || (pfd.revents & 1) == 0) return [];
        var buf = new byte[4096];
        var n = read(_master, buf, buf.Length);
        return n > 0 ? buf[..(int)n] : [];
    }

    public void Write(byte[] data)
    {
        if (!_closed) write(_master, data, data.Length);
    }

    public void Dispose()
    {
        if (_closed) return;
        _closed = true;
        close(_slave);
        close(_master);
    }
}
