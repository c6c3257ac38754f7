/*
 * Discovers EtherNet/IP devices and runs request and reply exchanges with them. A scan broadcasts
 * a ListIdentity request over UDP from each eligible local IPv4 address and collects the replies
 * into modules. When extra information is wanted, it then opens a TCP session to each module to
 * read host name, TCP settings, MAC address, configuration and, for some device types, Modbus data
 * before raising the discovery event. Every TCP exchange runs in the same order: ping, connect,
 * register a session to get a handle, stamp that handle into each message, send and read one reply
 * per message, then unregister and tear down. The client, stream and session handle are shared
 * instance state, so TCP exchanges on one instance run one at a time, as the sequential loop in
 * the scan does.
 */
namespace FieldBus.EIP
{
    using global::FieldBus.EIP.Enums;
    using global::FieldBus.Modules;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    public class EipHelper : FieldbusProtocol
    {
        /// <summary>
        /// Data type codes as carried in a parameter's data type attribute; the parameter reader
        /// casts the raw byte to this enum to choose how to decode values.
        /// </summary>
        public enum EnEipDataTypeCodes : int
        {
            AbbreviatedArray = 0xA1,
            FormalArray = 0xA3,
            UTIME = 0xC0,
            BOOL = 0xC1,
            SINT = 0xC2,
            INT = 0xC3,
            DINT = 0xC4,
            LINT = 0xC5,
            USINT = 0xC6,
            UINT = 0xC7,
            UDINT = 0xC8,
            ULINT = 0xC9,
            REAL = 0xCA,
            LREAL = 0xCB,
            STIME = 0xCC,
            DATE = 0xCD,
            TIME_OF_DAY = 0xCE,
            DATE_AND_TIME = 0xCF,
            STRING = 0xD0,
            BYTE = 0xD1,
            WORD = 0xD2,
            DWORD = 0xD3,
            LWORD = 0xD4,
            STRING2 = 0xD5,
            FTIME = 0xD6,
            LTIME = 0xD7,
            ITIME = 0xD8,
            STRINGN = 0xD9,
            SHORT_STRING = 0xDA,
            TIME = 0xDB,
            EPATH = 0xDC,
            ENGUNIT = 0xDD,
            STRINGI = 0xDE,
            NTIME = 0xDF,
        }

        /// <summary>
        /// Set by CreateTcpSession and cleared by DestroyTcpSession, so it is null between
        /// exchanges.
        /// </summary>
        private TcpClient TcpClient { get; set; } = null;
        private NetworkStream TcpNetworkStream { get; set; } = null;
        /// <summary>
        /// Handle returned by the device on registration; it is reset to zero whenever the session
        /// is unregistered or registration starts.
        /// </summary>
        private uint CurrentSessionHandle { get; set; } = 0;
        /// <summary>
        /// Well-known EtherNet/IP encapsulation port, used both for the TCP session and for the UDP
        /// ListIdentity broadcast.
        /// </summary>
        private int Port { get; } = 44818;

        /// <summary>
        /// Runs the scan on a thread-pool thread with extra information requested; nicId and nicIP
        /// narrow which interfaces and addresses broadcast.
        /// </summary>
        public override Task<FieldBusStatus> ScanAsync(string nicId, IPAddress nicIP)
        {
            return Task.Run(() =>
            {
                FieldBusStatus status = this.SendScanOnNetworks(true, nicId, nicIP);
                return status;
            });
        }
        /// <summary>
        /// A null address means every IPv4 address of the matching interfaces is scanned.
        /// </summary>
        public override Task<FieldBusStatus> ScanAsync(string nicId)
        {
            return this.ScanAsync(nicId, null);
        }

        /// <summary>
        /// Copies the first count bytes of array. Any other input (a null array, a count of zero or
        /// less, or a count past the end) yields a one-byte zeroed array, so callers never get
        /// null; for example, a read of 0 bytes becomes {0}.
        /// </summary>
        private static byte[] GetSubArray(byte[] array, int count)
        {
            byte[] result = new byte[1];

            if ((array != null) && (count > 0) && (array.Length >= count))
            {
                result = new byte[count];
                Array.Copy(array, result, count);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Waits at most 150 ms. Any exception from Ping is logged and treated as unreachable.
        /// </summary>
        private bool TryPing(IPAddress ip)
        {
            using (Ping pingSender = new Ping())
            {
                try
                {
                    PingReply reply = pingSender.Send(ip, 150);
                    return reply?.Status == IPStatus.Success;
                }
                catch
                {
                    LoggingManager.LogDebug("No response from Ping");
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns Unknown without registering when the ping fails or the connect throws. In both
        /// cases the stream stays null, which is what SendDataTcp checks before sending.
        /// </summary>
        private StatusEnum CreateTcpSession(IPAddress ip)
        {
            if (this.TryPing(ip) == false)
            {
                return StatusEnum.Unknown;
            }

            try
            {
                string host = ip.ToString();

                // The inherited TimeOut applies to each blocking socket call, so a silent device
                // makes Read throw instead of blocking forever.
                this.TcpClient = new TcpClient(host, this.Port)
                {
                    Client =
                    {
                       ReceiveTimeout = TimeOut,
                       SendTimeout = TimeOut,
                    },
                };

                this.TcpNetworkStream = this.TcpClient.GetStream();
            }
            catch (Exception ex)
            {
                LoggingManager.LogError(ex.ToString());
                return StatusEnum.Unknown;
            }

            // Registration needs the open stream, so it comes last; the reply header's status is
            // returned.
            StatusEnum status = this.RegisterSession();
            return status;
        }

        /// <summary>
        /// The order matters: the unregister message must go out while the stream is still open,
        /// and the disconnect comes before closing. Exceptions are swallowed, and the finally block
        /// nulls both references so the next exchange starts fresh and SendDataTcp's null check
        /// works.
        /// </summary>
        private void DestroyTcpSession()
        {
            try
            {
                this.UnRegisterSession();
                this.TcpClient?.Client.Disconnect(true);
                this.TcpNetworkStream?.Close();
                this.TcpNetworkStream?.Dispose();
                this.TcpClient?.Client.Close(1);
                this.TcpClient?.Close();
                this.TcpClient?.Dispose();
            }
            catch { }
            finally
            {
                this.TcpNetworkStream = null;
                this.TcpClient = null;
            }
        }

        /// <summary>
        /// Sends the messages in order over one fresh session and returns one reply buffer per
        /// message that succeeded, each from a single Read of up to 1024 bytes. An exception stops
        /// the loop, so the result can be shorter than data, and an unreachable device gives an
        /// empty array. Callers detect failure by comparing lengths.
        /// </summary>
        internal byte[][] SendDataTcp(IPAddress ipAddress, params EthernetMessage[] data)
        {
            List<byte[]> responses = new List<byte[]>();

            StatusEnum status1 = this.CreateTcpSession(ipAddress);

            if (this.TcpNetworkStream != null)
            {
                foreach (EthernetMessage m in data)
                {
                    try
                    {
                        // The handle is only known after registration, so messages are built with
                        // 0 and stamped here.
                        m.UpdateSessionHandle(this.CurrentSessionHandle);

                        this.TcpNetworkStream.Write(m.GetMessageBytes(), 0, m.GetMessageBytes().Length);

                        byte[] Rx_Buffer = new byte[1024];
                        int Count1 = this.TcpNetworkStream.Read(Rx_Buffer, 0, Rx_Buffer.Length);
                        Rx_Buffer = GetSubArray(Rx_Buffer, Count1);

                        responses.Add(Rx_Buffer);
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.LogError(ex.ToString());
                        break;
                    }
                }
            }

            // Runs on every path, including after a failed ping or connect.
            this.DestroyTcpSession();
            return responses.ToArray();
        }
        /// <summary>
        /// The handle is cleared first so that a failed registration leaves no stale handle behind.
        /// </summary>
        private StatusEnum RegisterSession()
        {
            this.CurrentSessionHandle = 0;
            byte[] Data = new RegisterSession().GetMessageBytes();

            try
            {
                this.TcpNetworkStream.Write(Data, 0, Data.Length);
                byte[] Rx_Buffer = new byte[1024];

                int Count = this.TcpNetworkStream.Read(Rx_Buffer, 0, Rx_Buffer.Length);
                Rx_Buffer = GetSubArray(Rx_Buffer, Count);

                RegisterSessionResponse RegisterSessionResp = new RegisterSessionResponse(Rx_Buffer);
                // Later messages and the unregister request carry this handle.
                this.CurrentSessionHandle = RegisterSessionResp.Header.SessionHandle;

                return RegisterSessionResp.Header.Status;
            }
            catch (Exception ex)
            {
                LoggingManager.LogError(ex.ToString());
            }

            return StatusEnum.Unknown;
        }
        /// <summary>
        /// Sends the unregister message but does not wait for a reply. A failed write is only
        /// logged, and the handle is reset either way.
        /// </summary>
        private void UnRegisterSession()
        {
            try
            {
                byte[] Data = new UnRegisterSession(this.CurrentSessionHandle).GetMessageBytes();
                this.TcpNetworkStream.Write(Data, 0, Data.Length);
            }
            catch { LoggingManager.LogError("Error un-registering session"); }

            this.CurrentSessionHandle = 0;
        }

        private FieldBusStatus SendScanOnNetworks(bool getExtraInformation, string nicId)
        {
            return this.SendScanOnNetworks(getExtraInformation, nicId, null);
        }
        /// <summary>
        /// Keeps only interfaces that are up, support multicast, have IPv4 properties, are not the
        /// loopback index and, when nicId is given, match it. Interfaces run in parallel and share
        /// responses, which SendScanMessage locks before adding.
        /// </summary>
        private FieldBusStatus SendScanOnNetworks(bool getExtraInformation, string nicId, IPAddress nicIP)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            List<EthernetIPModule> responses = new List<EthernetIPModule>();

            Parallel.ForEach(networkInterfaces, (ni) =>
            {
                if (ni != null && ni.OperationalStatus == OperationalStatus.Up && ni.SupportsMulticast && ni.GetIPProperties().GetIPv4Properties() != null)
                {
                    int index = ni.GetIPProperties().GetIPv4Properties().Index;
                    if (NetworkInterface.LoopbackInterfaceIndex == index) { return; }

                    if (!string.IsNullOrEmpty(nicId))
                    {
                        string id = ni.Id;
                        if (id != nicId) { return; }
                    }

                    UnicastIPAddressInformationCollection unicastAdresses = ni.GetIPProperties().UnicastAddresses;

                    bool dataSend = false;
                    // With nicIP given, only the matching address broadcasts; if that address is
                    // not IPv4, the interface is skipped entirely. If no address matches, dataSend
                    // stays false and every IPv4 address of the interface is scanned instead.
                    if (nicIP != null)
                    {
                        foreach (UnicastIPAddressInformation uip in unicastAdresses)
                        {
                            if (uip.Address.ToString() == nicIP.ToString())
                            {
                                dataSend = true;
                                if (uip.Address.AddressFamily != AddressFamily.InterNetwork) { return; }

                                this.SendScanMessage(uip, responses, ni.Description);
                                break;
                            }
                        }
                    }

                    if (!dataSend)
                    {
                        Parallel.ForEach(unicastAdresses, (uip) =>
                        {
                            if (uip.Address.AddressFamily != AddressFamily.InterNetwork) { return; }
                            this.SendScanMessage(uip, responses, ni.Description);
                        });
                    }
                }
            });

            // Collects MAC addresses already reported, so a device heard through two local
            // addresses is raised once.
            List<string> idList = new List<string>();
            foreach (EthernetIPModule module in responses)
            {
                if (getExtraInformation)
                {
                    // Only these two device types get a fifth query, for Modbus information.
                    bool addAdditionalEIPObject = (module.DeviceType == EipDeviceTypeEnum.CIPModbusDevice) || (module.DeviceType == EipDeviceTypeEnum.CommunicationsAdapter);

                    int count = (addAdditionalEIPObject) ? 5 : 4;
                    EthernetMessage[] data = new EthernetMessage[count];
                    data[0] = new GetHostName(0);
                    data[1] = new GetTcpSettings(0);
                    data[2] = new GetMacAddress(0);
                    data[3] = new GetConfigurationControl(0);

                    if (addAdditionalEIPObject)
                    {
                        data[4] = new GetModbusInfo(0);
                    }

                    byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(module.IpAddress), data);
                    // Details are applied only when every query got a reply; otherwise the module
                    // keeps its empty fields and is not marked reachable, but it is still reported
                    // below.
                    if (responsesData.Length == count)
                    {
                        module.HostName = new GetHostNameResponse(responsesData[0]).HostName;
                        module.SetTcpSetting(new GetTcpSettingsResponse(responsesData[1]));
                        module.MacAddress = new GetMacAddressResponse(responsesData[2]).MacAddress;
                        module.SetConfig(new GetConfigurationControlResponse(responsesData[3]));

                        // The catch covers both a device that was sent four queries, where there
                        // is no fifth reply, and a Modbus reply that cannot be parsed; either way
                        // the module is still marked reachable.
                        try { module.SetModbusDevice(new GetModbusInfoResponse(responsesData[4])); }
                        catch { LoggingManager.LogError("Could not get Modbus information"); }

                        module.SetIsReachableTrue();
                    }
                }

                // Modules with an empty MAC address skip this check and are always reported.
                if (!string.IsNullOrEmpty(module.MacAddress))
                {
                    if (idList.Contains(module.MacAddress)) { continue; }
                    idList.Add(module.MacAddress);
                }

                this.OnModuleDiscovered(module);
            }

            // Success means at least one identity reply arrived; it says nothing about whether the TCP
            // detail queries worked.
            FieldBusStatus status = responses.Count > 0 ? FieldBusStatus.Success : FieldBusStatus.Unknown;
            return status;
        }
        /// <summary>
        /// Binds a UDP socket to one local address on an ephemeral port, broadcasts a ListIdentity
        /// request and turns each reply into a module tagged with that address and interface name.
        /// Replies are read until a Receive times out or throws, or TimeOut milliseconds have
        /// passed since the send. Any setup failure is logged and adds no modules.
        /// </summary>
        private void SendScanMessage(UnicastIPAddressInformation uip, List<EthernetIPModule> responses, string nicName)
        {
            if (uip.Address.AddressFamily != AddressFamily.InterNetwork) { return; }

            // Using Blocking methods, less overhead than Asynchronous methods, requires less logic.
            try
            {
                IPEndPoint localEP = new IPEndPoint(uip.Address, 0);
                UdpClient socket = new UdpClient(localEP)
                {
                    EnableBroadcast = true,
                    Client = { ReceiveTimeout = TimeOut, SendTimeout = TimeOut },
                };
                using (UdpClient udpSocket = socket)
                {
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    // DontRoute keeps the limited broadcast on the network directly attached to
                    // the bound address.
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

                    IPEndPoint targetEP = new IPEndPoint(IPAddress.Broadcast, this.Port); // To any local IpAddress
                    byte[] Request = new ListIdentity(0, 0).GetMessageBytes();

                    int count = udpSocket.Send(Request, Request.Length, targetEP);
                    // A short send means no complete request went out, so there is nothing to wait
                    // for.
                    if (count != Request.Length) { return; }

                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0); // We expect to connect to any IpAddress
                    Stopwatch timer = new Stopwatch();
                    timer.Start();

                    do
                    {
                        try
                        {
                            byte[] Response = udpSocket.Receive(ref remoteEP);

                            ListIdentityResponse LIResponse = new ListIdentityResponse(Response);
                            string hostName = string.Empty;
                            string macAddress = string.Empty;
                            // Host name and MAC start empty; the scan fills them later from the
                            // TCP queries.
                            EthernetIPModule module = new EthernetIPModule(LIResponse, hostName, null, macAddress, null, null)
                            {
                                NetworkCardAddress = uip.Address,
                                NetworkCardName = nicName,
                            };

                            // Several interfaces and addresses add to this shared list at once.
                            lock (responses)
                            {
                                responses.Add(module);
                            }
                        }
                        catch { break; }
                    }
                    while (timer.ElapsedMilliseconds < TimeOut);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogError(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Sends one parameter attribute read, for instance param and attribute Attribute, over its
        /// own session; the method returns nothing to the caller.
        /// </summary>
        public void GetParamAttribute(EthernetIPModule eipModule, ushort param, ushort Attribute)
        {
            EthernetMessage[] data = new EthernetMessage[1];
            data[0] = new GetParamAttribute(0, param, Attribute);
            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), data);
            if (responsesData.Length == 1)
            {
            }
        }
    }



}
