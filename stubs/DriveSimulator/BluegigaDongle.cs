// Stand-in for a Bluegiga BLE dongle (BGAPI over its serial port) with one Optistick Smart in range: the program's serial port opens its pseudo-terminal.
using System.Text;

namespace DriveSimulator;

/// <summary>
/// A BGAPI dongle. Discovery reports one advertisement of the stick; connecting gives a link to
/// it with the stick's service and characteristic, and the Optibus frames written to that
/// characteristic reach the stick, whose answers come back as indications.
/// </summary>
public sealed class BluegigaDongle : IDisposable
{
    const string ServiceId = "55E405D2AF9FA98FE54A7DFE43535349", CharacteristicId = "16962447C62361BAD94B4D1E43535349";
    const int ServiceStart = 0x10, ServiceEnd = 0x20, Declaration = 0x11, ValueHandle = 0x12, ConfigHandle = 0x13, ChipVersionHandle = 28;
    const byte Connection = 1;
    public static readonly byte[] StickAddress = [0x66, 0x55, 0x44, 0x33, 0x22, 0x11];

    readonly Pty _pty = new();
    readonly Thread _thread;
    readonly OptistickSmart _stick;
    readonly List<byte> _written = [];
    volatile bool _stop;
    bool _discovering, _connected;

    public BluegigaDongle(OptistickSmart stick)
    {
        _stick = stick;
        _thread = new Thread(Run) { IsBackground = true, Name = "dongle " + _pty.PortName };
        _thread.Start();
    }

    public string PortName => _pty.PortName;

    /// <summary>The stick's name as it advertises it, ending with the product id 00 and a checksum: the sum of the hex text of what comes before.</summary>
    public string AdvertisedName
    {
        get
        {
            var body = _stick.Name + " 00";
            var sum = Convert.ToHexString(Encoding.ASCII.GetBytes(body)).Aggregate((byte)0, (s, c) => (byte)(s + c));
            return body + sum.ToString("X2");
        }
    }

    void Run()
    {
        var buffer = new List<byte>();
        while (!_stop)
        {
            buffer.AddRange(_pty.Read(50));
            while (buffer.Count >= 4 && buffer.Count >= 4 + (((buffer[0] & 7) << 8) | buffer[1]))
            {
                var length = 4 + (((buffer[0] & 7) << 8) | buffer[1]);
                var packet = buffer.GetRange(0, length).ToArray();
                buffer.RemoveRange(0, length);
                lock (this) Command(packet[2], packet[3], packet[4..]);
            }
        }
    }

    void Send(bool isEvent, byte classId, byte id, params byte[] payload) =>
        _pty.Write([(byte)((isEvent ? 0x80 : 0) | (payload.Length >> 8)), (byte)payload.Length, classId, id, .. payload]);

    static byte[] U16(int v) => [(byte)v, (byte)(v >> 8)];
    static byte[] Array8(byte[] data) => [(byte)data.Length, .. data];
    void Completed() => Send(true, 4, 1, [Connection, 0, 0, 0, 0]);

    void Command(byte classId, byte id, byte[] p)
    {
        switch (classId, id)
        {
            case (0, 1): Send(false, 0, 1); break;                                  // hello
            case (5, 1) or (5, 2) or (5, 3): Send(false, 5, id, 0, 0); break;       // bonding settings
            case (6, 2):                                                             // discover
                _discovering = true;
                Send(false, 6, 2, 0, 0);
                Send(true, 6, 0, [unchecked((byte)-60), 0, .. StickAddress, 0, 0, .. Array8([.. Array8([9, .. Encoding.ASCII.GetBytes(AdvertisedName)])])]);
                break;
            case (6, 4):                                                             // end procedure
                Send(false, 6, 4, U16(_discovering ? 0 : 0x0181));
                _discovering = false;
                break;
            case (6, 3):                                                             // connect direct
                var found = p[..6].SequenceEqual(StickAddress);
                Send(false, 6, 3, [.. U16(found ? 0 : 0x0180), Connection]);
                if (!found) break;
                _connected = true;
                Send(true, 3, 0, [Connection, 0x05, .. StickAddress, 0, .. U16(60), .. U16(500), .. U16(0), 0]);
                Send(true, 5, 4, [0, 16, 0, 0]);
                break;
            case (3, 0):                                                             // disconnect
                Send(false, 3, 0, [Connection, .. U16(_connected ? 0 : 0x0186)]);
                if (_connected) Send(true, 3, 4, [Connection, .. U16(0x0216)]);
                _connected = false;
                break;
            case (4, 3):                                                             // find information
                Send(false, 4, 3, Connection, 0, 0);
                foreach (var handle in new[] { ServiceStart, Declaration, ValueHandle, ConfigHandle })
                    Send(true, 4, 4, [Connection, .. U16(handle), .. Array8(U16(handle == ValueHandle ? 0x0001 : 0x2800 + handle))]);
                Completed();
                break;
            case (4, 1):                                                             // services
                Send(false, 4, 1, Connection, 0, 0);
                Send(true, 4, 2, [Connection, .. U16(ServiceStart), .. U16(ServiceEnd), .. Array8(Convert.FromHexString(ServiceId))]);
                Completed();
                break;
            case (4, 2):                                                             // characteristics
                Send(false, 4, 2, Connection, 0, 0);
                Send(true, 4, 5, [Connection, .. U16(Declaration), 3, .. Array8([0x28, .. U16(ValueHandle), .. Convert.FromHexString(CharacteristicId)])]);
                Completed();
                break;
            case (4, 4):                                                             // read the chip version
                Send(false, 4, 4, Connection, 0, 0);
                if (p[1] == ChipVersionHandle) Send(true, 4, 5, [Connection, .. U16(ChipVersionHandle), 0, .. Array8("1.05"u8.ToArray())]);
                break;
            case (4, 5):                                                             // attribute write
                Send(false, 4, 5, Connection, 0, 0);
                Completed();
                if ((p[1] | (p[2] << 8)) == ValueHandle) Take(p[4..]);
                break;
            default:
                Send(false, classId, id, U16(0x0183));
                break;
        }
    }

    /// <summary>Collects a frame written in pieces; the stick's answer, its status and '>' come back a moment later as indications of at most 20 bytes.</summary>
    void Take(byte[] data)
    {
        _written.AddRange(data);
        if (!data.Contains((byte)13)) return;
        var frame = _written.ToArray();
        _written.Clear();
        var answer = _stick.Answer(frame);
        if (answer == null) return;
        byte[] reply = [.. answer, .. Encoding.ASCII.GetBytes(_stick.SmartStatus.ToString("X2") + ">")];
        Task.Delay(20).ContinueWith(_ =>
        {
            lock (this)
                for (var at = 0; at < reply.Length; at += 20)
                    Send(true, 4, 5, [Connection, .. U16(ValueHandle), 2, .. Array8(reply[at..Math.Min(at + 20, reply.Length)])]);
        });
    }

    public void Dispose()
    {
        _stop = true;
        _thread.Join();
        _pty.Dispose();
    }
}
