/*
 * Drives a BLE dongle over a serial port with a binary request and response protocol. Open starts
 * two background threads: one reads packets from the port and either queues events or hands a
 * command's payload to the waiting sender, and the other drains the event queue into ApiEvent.
 * Each ble_cmd_ method builds a little-endian payload and sends it through SendCommand, which
 * blocks up to a second for the response with the same class and id. The method then wraps that
 * payload in a small response object, or returns null on timeout. CreateEvent turns event payloads
 * into typed objects, and BgErrorConversion maps result codes onto exceptions.
 */
namespace BelsaBex.Communications.Helpers.BluegigaApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// The Bluegiga BGAPI protocol over the serial port of a BLED112 dongle: binary commands that
    /// are answered by a response of the same class and id, and events that the dongle sends by
    /// itself. A packet is a 4-byte header (message type and length high bits, length low byte,
    /// class, id) and a little-endian payload.
    /// </summary>
    internal sealed class BgApi
    {
        #region Constants

        /// <summary>
        /// Bit of the header's first byte that marks an event.
        /// </summary>
        private const byte EventFlag = 0x80;

        /// <summary>
        /// Time a command waits for its response, in milliseconds.
        /// </summary>
        private const int ResponseTimeout = 1000;

        #endregion

        #region Fields

        /// <summary>
        /// Read only by the reading thread once Open has run; SendCommand writes to it from the
        /// caller's thread.
        /// </summary>
        private readonly SerialPort _port;
        /// <summary>
        /// Guards _awaitedResponse and _response, which both the reading thread and SendCommand
        /// touch.
        /// </summary>
        private readonly object _responseLock = new();
        /// <summary>
        /// Class and id of the response SendCommand waits for. It is set to (0xFF, 0xFF) between
        /// commands so that a late response matches nothing and is dropped.
        /// </summary>
        private (byte classId, byte commandId) _awaitedResponse;
        /// <summary>
        /// Payload of the matched response, handed from the reading thread to SendCommand.
        /// </summary>
        private byte[] _response;
        /// <summary>
        /// Set by the reading thread once the awaited response is stored; SendCommand waits on it.
        /// </summary>
        private readonly AutoResetEvent _responseReceived = new(false);
        private Thread _readThread;
        /// <summary>
        /// The reading thread adds events here, and the event thread that Open starts consumes them
        /// in order. Close completes the collection so that thread ends after draining whatever is
        /// queued.
        /// </summary>
        private readonly System.Collections.Concurrent.BlockingCollection<BgApiEvent> _events = new();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the protocol on the given serial port; the port is not opened yet.
        /// </summary>
        public BgApi(string serialPort)
        {
            // Uses 115200 baud, 8 data bits, no parity and one stop bit. The infinite read timeout
            // lets the reading thread block on the port until bytes arrive or the port closes.
            _port = new SerialPort(serialPort, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = SerialPort.InfiniteTimeout };
        }

        #endregion

        #region Events and properties

        /// <summary>
        /// Handles an event the dongle sent.
        /// </summary>
        public delegate void BgApiEventHandler(BgApiEvent evt);

        /// <summary>
        /// Raised, on the reading thread, for each event the dongle sends.
        /// </summary>
        public event BgApiEventHandler ApiEvent;

        /// <summary>
        /// Gets whether the serial port is open.
        /// </summary>
        public bool IsOpen => _port.IsOpen;

        #endregion

        #region Port

        /// <summary>
        /// Opens the serial port and starts reading packets from it.
        /// </summary>
        public void Open()
        {
            // Throws if the port cannot be opened, before either thread has started.
            _port.Open();
            // Background threads do not keep the process alive, so neither thread holds up
            // shutdown.
            _readThread = new Thread(ReadPackets) { IsBackground = true, Name = "BgApi" };
            _readThread.Start();
            // Events are handled on their own thread, in order: a handler that sends the next
            // command must not hold up the reading of that command's response.
            new Thread(() => { foreach (var evt in _events.GetConsumingEnumerable()) ApiEvent?.Invoke(evt); }) { IsBackground = true, Name = "BgApi events" }.Start();
        }

        /// <summary>
        /// Closes the serial port, which ends the reading thread.
        /// </summary>
        public void Close()
        {
            // Closing the port makes the blocked read in ReadPackets fail, which ends the reading
            // thread through its catch.
            if (_port.IsOpen)
            {
                _port.Close();
            }

            // Ends GetConsumingEnumerable in the event thread once the queue is empty; this runs
            // even when the port was not open.
            _events.CompleteAdding();
        }

        /// <summary>
        /// Writes a line to the communications log.
        /// </summary>
        public void log(string message, bool isError = false)
        {
            // Errors go to the error log, and everything else, such as the packet dumps from
            // SendCommand, goes to the trace log.
            if (isError)
            {
                BelsaBexCommunicationsLogger.LogError(message);
            }
            else
            {
                BelsaBexCommunicationsLogger.LogTrace(message);
            }
        }

        /// <summary>
        /// Runs on the reading thread and reads exactly one packet per pass: the 4-byte header,
        /// then the payload. The payload's 11-bit length is the low 3 bits of the first byte
        /// followed by the second byte. For header 80 0A 06 00 the length is ((0x80 &amp; 7)
        /// &lt;&lt; 8) | 0x0A = 10, and the high bit marks an event.
        /// </summary>
        private void ReadPackets()
        {
            try
            {
                var stream = _port.BaseStream;
                while (_port.IsOpen)
                {
                    var header = ReadExactly(stream, 4);
                    var payload = ReadExactly(stream, ((header[0] & 0x07) << 8) | header[1]);
                    // Events go to the queue rather than straight to ApiEvent, so a slow handler
                    // never stops the reading.
                    if ((header[0] & EventFlag) != 0)
                    {
                        // An InvalidOperationException from Add, raised when Close has already
                        // completed the queue, ends the loop the same way a closed port does.
                        _events.Add(CreateEvent(header[2], header[3], payload));
                    }
                    else
                    {
                        // A response is kept only when its class and id match the command being
                        // waited for; any other response is discarded.
                        lock (_responseLock)
                        {
                            if (_awaitedResponse == (header[2], header[3]))
                            {
                                _response = payload;
                                _responseReceived.Set();
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException or InvalidOperationException or ObjectDisposedException or OperationCanceledException)
            {
                // The port was closed or removed.
            }
        }

        /// <summary>
        /// Loops because a serial stream may return fewer bytes than asked for. A count of 0
        /// returns an empty array without reading, and a read of 0 bytes means the port closed and
        /// becomes an IOException.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("Port closed");
                }

                read += n;
            }

            return buffer;
        }

        /// <summary>
        /// Sends a command and waits for its response; returns the response payload, or null
        /// when none came in time.
        /// </summary>
        private byte[] SendCommand(byte classId, byte commandId, params byte[] payload)
        {
            // Throws at once when the port is closed, rather than waiting out the timeout.
            if (!_port.IsOpen)
            {
                throw new BgApiException("Bluegiga port is not open");
            }

            // Arming must happen before the write, because a fast response read before
            // _awaitedResponse is set would be discarded. Reset clears a signal left by a response
            // that matched just as a previous wait timed out.
            lock (_responseLock)
            {
                _awaitedResponse = (classId, commandId);
                _response = null;
                _responseReceived.Reset();
            }

            // The first byte carries the payload length's high 3 bits with the event bit clear,
            // which marks a command. A 15-byte payload for class 6, id 3 gives the header 00 0F 06
            // 03.
            var packet = new byte[] { (byte)((payload.Length >> 8) & 0x07), (byte)payload.Length, classId, commandId }.Concat(payload).ToArray();
            // Logs the packet as hex; the hello command, which has no payload, shows as --> 00 00
            // 00 01.
            log("--> " + string.Join(" ", packet.Select(x => x.ToString("X2"))));
            _port.Write(packet, 0, packet.Length);

            // WaitOne also resets the auto-reset event. Calls must not overlap, because a second
            // concurrent caller would replace the awaited class and id.
            var received = _responseReceived.WaitOne(ResponseTimeout);
            lock (_responseLock)
            {
                // Disarms before returning, so a response arriving after the timeout is dropped
                // instead of being taken by the next command.
                _awaitedResponse = (0xFF, 0xFF);
                return received ? _response : null;
            }
        }

        /// <summary>
        /// Encodes a 16-bit value little-endian, low byte first: 0x1234 gives 34 12, and bits above
        /// 16 are dropped.
        /// </summary>
        private static byte[] UInt16(int value) => new[] { (byte)value, (byte)(value >> 8) };

        /// <summary>
        /// Prefixes a one-byte length, so data must be at most 255 bytes; a 2-byte UUID becomes 02
        /// followed by its two bytes.
        /// </summary>
        private static byte[] WithLength(byte[] data) => new[] { (byte)data.Length }.Concat(data).ToArray();

        #endregion

        #region Commands

        /// <summary>
        /// The response payload is not read: any response means the dongle answered, and null means
        /// none came within ResponseTimeout.
        /// </summary>
        public ble_msg_system_hello_rsp_t ble_cmd_system_hello()
        {
            var rsp = SendCommand(0, 1);
            return rsp is null ? null : new ble_msg_system_hello_rsp_t();
        }

        public ble_msg_gap_discover_rsp_t ble_cmd_gap_discover(ble_GAP_DiscoveryMode mode)
        {
            // Sends the mode as one byte; the result word is the first two bytes of the response
            // payload.
            var rsp = SendCommand(6, 2, (byte)mode);
            return rsp is null ? null : new ble_msg_gap_discover_rsp_t { Result = Error(rsp, 0) };
        }

        public ble_msg_gap_end_procedure_rsp_t ble_cmd_gap_end_procedure()
        {
            var rsp = SendCommand(6, 4);
            return rsp is null ? null : new ble_msg_gap_end_procedure_rsp_t { Result = Error(rsp, 0) };
        }

        public ble_msg_gap_connect_direct_rsp_t ble_cmd_gap_connect_direct(bd_addr address, int addressType, int connectionIntervalMin, int connectionIntervalMax, int timeout, int latency)
        {
            // The payload is the 6 address bytes as stored in bd_addr, then the address type byte,
            // then the minimum interval, maximum interval, timeout and latency as 16-bit
            // little-endian values, 15 bytes in all.
            var payload = address.Address.Concat(new[] { (byte)addressType }).Concat(UInt16(connectionIntervalMin))
                .Concat(UInt16(connectionIntervalMax)).Concat(UInt16(timeout)).Concat(UInt16(latency)).ToArray();
            var rsp = SendCommand(6, 3, payload);
            // The connection handle is the byte after the 2-byte result.
            return rsp is null ? null : new ble_msg_gap_connect_direct_rsp_t { Result = Error(rsp, 0), connection_handle = rsp[2] };
        }

        public ble_msg_sm_set_bondable_mode_rsp_t ble_cmd_sm_set_bondable_mode(int bondable)
        {
            // The responses to this command and to ble_cmd_sm_set_parameters carry no fields here,
            // so only their arrival is checked.
            var rsp = SendCommand(5, 1, (byte)bondable);
            return rsp is null ? null : new ble_msg_sm_set_bondable_mode_rsp_t();
        }

        public ble_msg_sm_set_parameters_rsp_t ble_cmd_sm_set_parameters(int mitm, int minimumKeySize, int ioCapabilities)
        {
            var rsp = SendCommand(5, 3, (byte)mitm, (byte)minimumKeySize, (byte)ioCapabilities);
            return rsp is null ? null : new ble_msg_sm_set_parameters_rsp_t();
        }

        public ble_msg_sm_delete_bonding_rsp_t ble_cmd_sm_delete_bonding(int handle)
        {
            var rsp = SendCommand(5, 2, (byte)handle);
            return rsp is null ? null : new ble_msg_sm_delete_bonding_rsp_t { Result = Error(rsp, 0) };
        }

        public ble_msg_sm_passkey_entry_rsp_t ble_cmd_sm_passkey_entry(int handle, long passkey)
        {
            // The passkey is cast to uint and written by BitConverter in the machine's byte order.
            // On a little-endian machine, 123456 becomes 40 E2 01 00 after the handle byte.
            var rsp = SendCommand(5, 4, new[] { (byte)handle }.Concat(BitConverter.GetBytes((uint)passkey)).ToArray());
            return rsp is null ? null : new ble_msg_sm_passkey_entry_rsp_t { Result = Error(rsp, 0) };
        }

        public ble_msg_attclient_attribute_write_rsp_t ble_cmd_attclient_attribute_write(int connection, int attributeHandle, byte[] data)
        {
            // The payload is the connection byte, the 16-bit attribute handle, then the data with
            // its length byte, which limits the data to 255 bytes.
            var rsp = SendCommand(4, 5, new[] { (byte)connection }.Concat(UInt16(attributeHandle)).Concat(WithLength(data)).ToArray());
            // Attribute-client and disconnect responses start with the connection byte, so their
            // result word sits at offset 1.
            return rsp is null ? null : new ble_msg_attclient_attribute_write_rsp_t { connection = rsp[0], Result = Error(rsp, 1) };
        }

        public ble_msg_attclient_read_by_type_rsp_t ble_cmd_attclient_read_by_type(int connection, int start, int end, byte[] uuid)
        {
            // The response object holds only the connection and the result word.
            var rsp = SendCommand(4, 2, new[] { (byte)connection }.Concat(UInt16(start)).Concat(UInt16(end)).Concat(WithLength(uuid)).ToArray());
            return rsp is null ? null : new ble_msg_attclient_read_by_type_rsp_t { connection = rsp[0], Result = Error(rsp, 1) };
        }

        public ble_msg_attclient_read_by_group_type_rsp_t ble_cmd_attclient_read_by_group_type(int connection, int start, int end, byte[] uuid)
        {
            var rsp = SendCommand(4, 1, new[] { (byte)connection }.Concat(UInt16(start)).Concat(UInt16(end)).Concat(WithLength(uuid)).ToArray());
            return rsp is null ? null : new ble_msg_attclient_read_by_group_type_rsp_t { connection = rsp[0], Result = Error(rsp, 1) };
        }

        public ble_msg_attclient_find_information_rsp_t ble_cmd_attclient_find_information(int connection, int start, int end)
        {
            var rsp = SendCommand(4, 3, new[] { (byte)connection }.Concat(UInt16(start)).Concat(UInt16(end)).ToArray());
            return rsp is null ? null : new ble_msg_attclient_find_information_rsp_t { connection = rsp[0], Result = Error(rsp, 1) };
        }

        public ble_msg_attclient_read_by_handle_rsp_t ble_cmd_attclient_read_by_handle(int connection, int handle)
        {
            var rsp = SendCommand(4, 4, new[] { (byte)connection }.Concat(UInt16(handle)).ToArray());
            return rsp is null ? null : new ble_msg_attclient_read_by_handle_rsp_t { connection = rsp[0], Result = Error(rsp, 1) };
        }

        public ble_msg_connection_disconnect_rsp_t ble_cmd_connection_disconnect(int connection)
        {
            var rsp = SendCommand(3, 0, (byte)connection);
            return rsp is null ? null : new ble_msg_connection_disconnect_rsp_t { connection = rsp[0], Result = Error(rsp, 1) };
        }

        /// <summary>
        /// Reads a little-endian result word at offset, so bytes 86 01 give 0x0186,
        /// ble_err_not_connected. A payload shorter than offset + 2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static ble_error Error(byte[] payload, int offset) => (ble_error)(payload[offset] | (payload[offset + 1] << 8));

        #endregion

        #region Events

        /// <summary>
        /// Called on the reading thread for every event packet. Known class and id pairs get typed
        /// objects filled from fixed offsets, any other pair gets a plain BgApiEvent, and every
        /// event keeps its whole payload in Data.
        /// </summary>
        private static BgApiEvent CreateEvent(byte classId, byte eventId, byte[] data)
        {
            // Reads a little-endian 16-bit field at offset.
            int U16(int offset) => data[offset] | (data[offset + 1] << 8);
            // Reads a variable-length array whose length is the byte at offset, with the bytes
            // following it; for 03 AA BB CC it yields AA BB CC.
            byte[] Array8(int offset) => data.Skip(offset + 1).Take(data[offset]).ToArray();
            // Copies six address bytes in wire order, so bd_addr.ToString shows them reversed.
            bd_addr Address(int offset) => new() { Address = data.Skip(offset).Take(6).ToArray() };

            // The rssi byte is cast to sbyte, so 0xC4 gives -60. In the connection status event,
            // bytes 9 to 14 are not read into fields and stay only in Data.
            BgApiEvent evt = (classId, eventId) switch
            {
                (6, 0) => new ble_msg_gap_scan_response_evt_t { rssi = (sbyte)data[0], packet_type = data[1], sender = Address(2), address_type = data[8], bond = data[9], data = Array8(10) },
                (3, 0) => new ble_msg_connection_status_evt_t { connection = data[0], flags = data[1], address = Address(2), address_type = data[8], bonding = data[15] },
                (3, 4) => new ble_msg_connection_disconnected_evt_t { connection = data[0], reason = U16(1) },
                (4, 1) => new ble_msg_attclient_procedure_completed_evt_t { connection = data[0], Result = (ble_error)U16(1), chrhandle = U16(3) },
                (4, 2) => new ble_msg_attclient_group_found_evt_t { connection = data[0], start = U16(1), end = U16(3), uuid = Array8(5) },
                (4, 4) => new ble_msg_attclient_find_information_found_evt_t { connection = data[0], chrhandle = U16(1), uuid = Array8(3) },
                (4, 5) => new ble_msg_attclient_attribute_value_evt_t { connection = data[0], atthandle = U16(1), type = (attribute_value_type)data[3], value = Array8(4) },
                (5, 1) => new ble_msg_sm_bonding_fail_evt_t { handle = data[0], Result = (ble_error)U16(1) },
                (5, 3) => new ble_msg_sm_passkey_request_evt_t { handle = data[0] },
                (5, 4) => new ble_msg_sm_bond_status_evt_t { bond = data[0], keysize = data[1], mitm = data[2], keys = data[3] },
                _ => new BgApiEvent()
            };
            // Class goes in the high byte and id in the low byte, so an attribute value event,
            // class 4 id 5, has Id 0x0405.
            evt.Id = (classId << 8) | eventId;
            evt.Data = data;
            return evt;
        }

        #endregion

        #region Types

        /// <summary>
        /// A Bluetooth device address, least significant byte first.
        /// </summary>
        public class bd_addr
        {
            /// <summary>
            /// Holds the six bytes in the order they travel, least significant first.
            /// </summary>
            public byte[] Address { get; set; } = new byte[6];

            /// <summary>
            /// Reverses the bytes for display, so 01 02 03 04 05 06 prints as 06:05:04:03:02:01.
            /// </summary>
            public override string ToString() => string.Join(":", Address.Reverse().Select(x => x.ToString("X2")));
        }

        /// <summary>
        /// Values are the result words read by Error and U16. A word with no member here still
        /// casts and keeps its number.
        /// </summary>
        public enum ble_error : ushort
        {
            ble_err_success = 0,
            ble_err_invalid_param = 0x0180,
            ble_err_wrong_state = 0x0181,
            ble_err_out_of_memory = 0x0182,
            ble_err_not_implemented = 0x0183,
            ble_err_invalid_command = 0x0184,
            ble_err_timeout = 0x0185,
            ble_err_not_connected = 0x0186,
            ble_err_sm_passkey_entry_failed = 0x0301,
            ble_err_sm_authentication_failure = 0x0305,
        }

        /// <summary>
        /// CreateEvent casts the byte after the attribute handle in an attribute value event to
        /// this type.
        /// </summary>
        public enum attribute_value_type : byte
        {
            attclient_attribute_value_type_read = 0,
            attclient_attribute_value_type_notify = 1,
            attclient_attribute_value_type_indicate = 2,
            attclient_attribute_value_type_read_by_type = 3,
            attclient_attribute_value_type_read_blob = 4,
            attclient_attribute_value_type_indicate_rsp_req = 5,
        }

        /// <summary>
        /// ble_cmd_gap_discover sends this value as a single byte.
        /// </summary>
        public enum ble_GAP_DiscoveryMode : byte
        {
            gap_discover_limited = 0,
            gap_discover_generic = 1,
            gap_discover_observation = 2,
        }

        public enum ble_Bondable : byte
        {
            ble_sm_bondable_no = 0,
            ble_sm_bondable_yes = 1,
        }

        /// <summary>
        /// A null from a command means no response came within the timeout, not an error code. A
        /// non-null Result still needs checking, for example with BgErrorConversion.
        /// </summary>
        public class ble_msg_system_hello_rsp_t { }
        public class ble_msg_sm_set_bondable_mode_rsp_t { }
        public class ble_msg_sm_set_parameters_rsp_t { }
        public class ble_msg_gap_discover_rsp_t { public ble_error Result { get; set; } }
        public class ble_msg_gap_end_procedure_rsp_t { public ble_error Result { get; set; } }
        public class ble_msg_gap_connect_direct_rsp_t { public ble_error Result { get; set; } public int connection_handle { get; set; } }
        public class ble_msg_sm_delete_bonding_rsp_t { public ble_error Result { get; set; } }
        public class ble_msg_sm_passkey_entry_rsp_t { public ble_error Result { get; set; } }
        public class ble_msg_attclient_attribute_write_rsp_t { public int connection { get; set; } public ble_error Result { get; set; } }
        public class ble_msg_attclient_read_by_type_rsp_t { public int connection { get; set; } public ble_error Result { get; set; } }
        public class ble_msg_attclient_read_by_group_type_rsp_t { public int connection { get; set; } public ble_error Result { get; set; } }
        public class ble_msg_attclient_find_information_rsp_t { public int connection { get; set; } public ble_error Result { get; set; } }
        public class ble_msg_attclient_read_by_handle_rsp_t { public int connection { get; set; } public ble_error Result { get; set; } }
        public class ble_msg_connection_disconnect_rsp_t { public int connection { get; set; } public ble_error Result { get; set; } }

        /// <summary>
        /// CreateEvent fills this for class 6, id 0: rssi, packet type, sender address, address
        /// type, bond, and the advertised data with its length byte removed.
        /// </summary>
        public class ble_msg_gap_scan_response_evt_t : BgApiEvent
        {
            public int rssi { get; set; }
            public int packet_type { get; set; }
            public bd_addr sender { get; set; }
            public int address_type { get; set; }
            public int bond { get; set; }
            public byte[] data { get; set; }
        }

        public class ble_msg_connection_status_evt_t : BgApiEvent
        {
            public int connection { get; set; }
            public int flags { get; set; }
            public bd_addr address { get; set; }
            public int address_type { get; set; }
            public int bonding { get; set; }
        }

        public class ble_msg_connection_disconnected_evt_t : BgApiEvent
        {
            public int connection { get; set; }
            public int reason { get; set; }
        }

        public class ble_msg_attclient_procedure_completed_evt_t : BgApiEvent
        {
            public int connection { get; set; }
            public ble_error Result { get; set; }
            public int chrhandle { get; set; }
        }

        public class ble_msg_attclient_group_found_evt_t : BgApiEvent
        {
            public int connection { get; set; }
            public int start { get; set; }
            public int end { get; set; }
            public byte[] uuid { get; set; }

            /// <summary>
            /// Gets the UUID as hex, in the order it came over the air.
            /// </summary>
            public string uuidString => string.Concat(uuid.Select(x => x.ToString("X2")));
        }

        public class ble_msg_attclient_find_information_found_evt_t : BgApiEvent
        {
            public int connection { get; set; }
            public int chrhandle { get; set; }
            public byte[] uuid { get; set; }
        }

        public class ble_msg_attclient_attribute_value_evt_t : BgApiEvent
        {
            public int connection { get; set; }
            public int atthandle { get; set; }
            public attribute_value_type type { get; set; }
            public byte[] value { get; set; }

            /// <summary>
            /// Gets the value as hex, in the order it came over the air.
            /// </summary>
            public string ValueString => string.Concat(value.Select(x => x.ToString("X2")));
        }

        public class ble_msg_sm_bonding_fail_evt_t : BgApiEvent
        {
            public int handle { get; set; }
            public ble_error Result { get; set; }
        }

        public class ble_msg_sm_passkey_request_evt_t : BgApiEvent
        {
            public int handle { get; set; }
        }

        public class ble_msg_sm_bond_status_evt_t : BgApiEvent
        {
            public int bond { get; set; }
            public int keysize { get; set; }
            public int mitm { get; set; }
            public int keys { get; set; }
        }

        #endregion
    }

    /// <summary>
    /// An event the dongle sent: its class and id, and its payload.
    /// </summary>
    internal class BgApiEvent
    {
        /// <summary>
        /// Gets or sets the event's class (high byte) and id (low byte).
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the event's payload.
        /// </summary>
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }

    /// <summary>
    /// The dongle refused a command or did not answer.
    /// </summary>
    internal class BgApiException : Exceptions.BelsaBexCommunicationException
    {
        public BgApiException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Turns a BGAPI result code into the exception it stands for.
    /// </summary>
    internal static class BgErrorConversion
    {
        /// <summary>
        /// Returns for success; throws for any other result.
        /// </summary>
        public static void ConvertBluegigaError(BgApi.ble_error error)
        {
            // Codes outside the enum fall to the default and are thrown as BgApiException. The
            // message then shows the number, since Enum.ToString prints undefined values as
            // numbers.
            switch (error)
            {
                case BgApi.ble_error.ble_err_success:
                    return;
                // Both security-manager failures map to the same IncorrectBlePairingKeyException.
                case BgApi.ble_error.ble_err_sm_passkey_entry_failed:
                case BgApi.ble_error.ble_err_sm_authentication_failure:
                    throw new Exceptions.IncorrectBlePairingKeyException($"Bluegiga error {error}");
                case BgApi.ble_error.ble_err_not_connected:
                    throw new Exceptions.LostConnectionException($"Bluegiga error {error}");
                default:
                    throw new BgApiException($"Bluegiga error {error}");
            }
        }
    }
}
