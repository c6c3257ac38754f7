/*
 * Reports USB serial ports that appear or disappear by polling. StartListening takes a snapshot of
 * the present ports and starts a timer. Each tick takes a fresh list, swaps it in under the lock,
 * then raises Removed for keys that are gone and Inserted for keys that are new. The lock guards
 * both the timer and the snapshot, so starting, stopping and ticks do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BelsaBex.Communications;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Enums;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// Watches the USB serial ports by listing the computer's serial ports every PollInterval and
    /// comparing the list with the one before.
    /// </summary>
    public class UsbServices : IUsbServices, IDisposable
    {
        #region Fields
        private readonly object _lock = new object();
        private Timer _timer;
        private Dictionary<string, SerialPortInformation> _ports = new Dictionary<string, SerialPortInformation>();
        #endregion

        public event EventHandler<UsbSerialEventArgs> Inserted;

        public event EventHandler<UsbSerialEventArgs> Removed;

        public static TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(1);

        #region Methods
        public void StartListening()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    return;
                }
                _ports = ListUsbPorts();
                // Ports present now raise no Inserted event. The first tick comes one PollInterval
                // later, and PollInterval is read only here.
                _timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
            }
        }

        public void StopListening()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        public void Dispose() => StopListening();

        private static Dictionary<string, SerialPortInformation> ListUsbPorts()
        {
            // A missing port list counts as empty. A connection string listed twice keeps its
            // first entry, so ToDictionary does not throw.
            return (CommsConnection.AvailableSerialPorts ?? Array.Empty<SerialPortInformation>())
                .Where(p => p.PortType == SerialPortType.Usb)
                .GroupBy(p => p.ConnectionString)
                .ToDictionary(g => g.Key, g => g.First());
        }

        private void Poll()
        {
            Dictionary<string, SerialPortInformation> before, now;
            lock (_lock)
            {
                // A tick already queued when StopListening ran finds no timer and does nothing.
                if (_timer == null)
                {
                    return;
                }
                before = _ports;
                now = ListUsbPorts();
                _ports = now;
            }
            // Events are raised after the lock is released. With keys A and B before and B and C
            // now, Removed comes for A, then Inserted for C. A port whose key is unchanged raises
            // nothing.
            foreach (var removed in before.Where(p => !now.ContainsKey(p.Key)))
            {
                Removed?.Invoke(this, new UsbSerialEventArgs { SerialPortInfo = removed.Value });
            }
            foreach (var inserted in now.Where(p => !before.ContainsKey(p.Key)))
            {
                Inserted?.Invoke(this, new UsbSerialEventArgs { SerialPortInfo = inserted.Value });
            }
        }
        #endregion
    }
}
