/*
 * Carries the HICP and SHICP exchanges over UDP port 3250. A scan broadcasts both scan kinds from
 * every usable IPv4 address and turns the replies into module objects. A command broadcasts one
 * message, or a seed request and then the message, and waits for one reply it can parse.
 * TorrelioMessageBuilder chooses the response class from the command sent and the first byte of
 * the datagram. TorrelioHash hashes password, challenge and payload with Blake2s and prefixes the
 * challenge.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace FieldBus.Torrelio;

/// <summary>
///     Class describing HICP responses
/// </summary>
internal abstract class HicpMessageResponse
{
    /// <summary>
    /// Raw datagram from which subclasses decode their fields.
    /// </summary>
    protected readonly byte[] _messageBytes;

    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="messageBytes">Byte array describing the Response.</param>
    public HicpMessageResponse(byte[] messageBytes)
    {
        _messageBytes = messageBytes;
    }
}

internal class TorrelioHash
{
    /// <summary>
    /// Hashes the UTF-8 password (left out when null or empty), then the challenge, then the
    /// payload, with unkeyed Blake2s into resultLength bytes. It returns the challenge followed by
    /// the digest, so a four-byte challenge with the default 32 gives 36 bytes. A negative Blake2S
    /// return gives null.
    /// </summary>
    public byte[] Encode(byte[] challenge, string password, byte[] payloadDataBytes, int resultLength = 32)
    {
        var challengeBytes = new List<byte>();

        if (!string.IsNullOrEmpty(password))
            challengeBytes.AddRange(Encoding.UTF8.GetBytes(password));

        challengeBytes.AddRange(challenge);
        challengeBytes.AddRange(payloadDataBytes);

        var result = new Blake2s();
        var output = new byte[resultLength];
        var retVal = result.Blake2S(ref output, resultLength, null, 0, challengeBytes.ToArray(),
            challengeBytes.Count);

        if (retVal < 0)
            return null;

        var resultBytes = new List<byte>();
        resultBytes.AddRange(challenge);
        resultBytes.AddRange(output);

        return resultBytes.ToArray();
    }
}

/// <summary>
///     Implementation of the HICP protocol
/// </summary>
internal class TorrelioHelper : FieldbusProtocol
{
    /// <summary>
    /// Scan and command sockets bind to this port locally and also broadcast to it.
    /// </summary>
    private static int Port => 3250; //Should be constant to properly implement the protocol

    /// <summary>
    /// Valid only within one SendAndReceive or SendAndReceiveWithAuth call. Each call creates it in
    /// SetupUdpClient, uses it in SendData and closes it in CloseUdpClient, in that order.
    /// </summary>
    private UdpClient UdpClient { get; set; }


    /// <summary>
    ///     Execute a HICP Scan and update Modules list.
    /// </summary>
    /// <returns>The scan status</returns>
    public override Task<FieldBusStatus> ScanAsync(string nicId)
    {
        // Runs the blocking scan on a thread-pool thread and returns SendScan's status.
        return Task.Run(() =>
        {
            var returnVal = SendScan(nicId);

            return returnVal;
        });
    }

    public override Task<FieldBusStatus> ScanAsync(string nicId, IPAddress nicIP)
    {
        return ScanAsync(nicId);
    }

    /// <summary>
    /// Binding to the card's own address on the protocol port ties the broadcast to that card, and
    /// DontRoute asks the socket not to use the routing table. Any exception is logged and returns
    /// false, and the callers then send nothing.
    /// </summary>
    private bool SetupUdpClient(IPAddress networkCardAddress)
    {
        var ipEndPoint = new IPEndPoint(networkCardAddress, Port);
        try
        {
            UdpClient = new UdpClient
            {
                EnableBroadcast = true,
                Client =
                {
                    ReceiveTimeout = TimeOut,
                    SendTimeout = TimeOut,
                },
            };


            UdpClient.Client.Bind(ipEndPoint);
            UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

            return true;
        }
        catch
        {
            LoggingManager.LogError("Failed to setup UDP connection");
            return false;
        }
    }

    /// <summary>
    /// Null-conditional so it can run after a failed setup. The field keeps the closed client until
    /// the next setup replaces it.
    /// </summary>
    private void CloseUdpClient()
    {
        UdpClient?.Close();
        UdpClient?.Dispose();
    }

    /// <summary>
    /// Null means the setup or send failed, no reply was awaited, or nothing parseable arrived
    /// before the timeout.
    /// </summary>
    internal HicpMessageResponse SendAndReceive(IPAddress networkCardAddress,
        IHicpMessage messageToSend, bool waitForResponse)
    {
        var isSetup = SetupUdpClient(networkCardAddress);

        HicpMessageResponse retVal = null;

        if (isSetup)
        {
            retVal = SendData(networkCardAddress, messageToSend, waitForResponse);
        }

        CloseUdpClient();

        return retVal;
    }

    /// <summary>
    /// The seed request always waits for a reply, whatever waitForResponse says. Anything other
    /// than a challenge reply ends the call and is returned unchanged, after the socket is closed.
    /// </summary>
    internal HicpMessageResponse SendAndReceiveWithAuth(IPAddress networkCardAddress,
        Torrelio.SHICP.AuthChallengeRequest authChallengeRequest, IHicpMessage messageToSend, bool waitForResponse)
    {
        var isSetup = SetupUdpClient(networkCardAddress);

        HicpMessageResponse retVal = null;

        if (isSetup)
        {
            //Send auth request and wait for response
            retVal = SendData(networkCardAddress, authChallengeRequest, true);

            if (retVal is not Torrelio.SHICP.AuthChallengeResponse authChallengeResponse)
            {
                CloseUdpClient();
                return retVal;
            }

            //Update message with challenge
            messageToSend.UpdateChallengeBytes(authChallengeResponse.Challenge);

            //Send the configuration data
            retVal = SendData(networkCardAddress, messageToSend, waitForResponse);
        }

        CloseUdpClient();

        return retVal;
    }

    /// <summary>
    /// Sends to the broadcast address rather than to the module. While waiting, datagrams from the
    /// card's own address are skipped, as are those the builder cannot parse for this command, and
    /// the first parsed reply ends the loop. A Receive that reaches the socket timeout throws; this
    /// is logged and returns null.
    /// </summary>
    private HicpMessageResponse SendData(IPAddress networkCardAddress,
        IHicpMessage messageToSend, bool waitForResponse)
    {
        var remoteEp = new IPEndPoint(IPAddress.Broadcast, Port);

        var data = messageToSend.GetBytes();

        try
        {
            UdpClient?.Send(data, data.Length, remoteEp);
        }
        catch
        {
            LoggingManager.LogDebug("Failed to send via UDP");
            return null;
        }

        var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

        HicpMessageResponse response = null;

        if (!waitForResponse)
            return response;


        // The deadline is checked only between receives, so a blocking Receive can run up to one
        // more ReceiveTimeout past it.
        using var stopWatchTimeOut = new CancellationTokenSource(TimeOut);
        var messageBuilder = new TorrelioMessageBuilder();

        try
        {
            do
            {
                var retVal = UdpClient?.Receive(ref remoteEndPoint);

                if (remoteEndPoint.Address.Equals(networkCardAddress))
                    continue;

                response = messageBuilder.BuildhicpMessageResponse(messageToSend.GetCommandId(), retVal);

                if (response == null)
                    continue;

                break;
            } while (!stopWatchTimeOut.IsCancellationRequested);
        }
        catch
        {
            LoggingManager.LogError("Failed to receive UDP messages");
        }

        return response;
    }

    /// <summary>
    /// Walks all interfaces in parallel, and within each interface all IPv4 unicast addresses in
    /// parallel, collecting modules into one shared list. An empty nicId means every interface;
    /// otherwise only the interface whose Id matches is scanned.
    /// </summary>
    private FieldBusStatus SendScan(string nicId)
    {
        var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        var responses = new List<Modules.HICPModule>();

        //For each nic - send SCAN HICP request
        Parallel.ForEach(networkInterfaces, ni =>
        {
            //HICP isn't supported on point to point or non-multicast, etc..
            if ((ni.OperationalStatus != OperationalStatus.Up) || !ni.SupportsMulticast ||
                ni.GetIPProperties().GetIPv4Properties() == null)
                return;

            //Skip loopback
            var index = ni.GetIPProperties().GetIPv4Properties().Index;
            // Interfaces whose IPv4 index equals the loopback index are skipped.
            if (NetworkInterface.LoopbackInterfaceIndex == index)
            {
                return;
            }

            if (!string.IsNullOrEmpty(nicId))
            {
                if (ni.Id != nicId)
                {
                    return;
                }
            }

            var unicastIPAddressInformationCollection = ni.GetIPProperties().UnicastAddresses;

            Parallel.ForEach(unicastIPAddressInformationCollection, uip =>
            {
                //Check it's not an IPV6 address
                if (uip.Address.AddressFamily != AddressFamily.InterNetwork)
                    return;

                //Send SCAN message
                SendScanMessage(ni, uip, responses);
            });
        });

        // Because of the parallel loops the list order varies, and a module seen more than once
        // keeps only its first entry for each MacAddress. The returned status counts the list
        // before this filtering.
        var moduleIDs = new List<string>();
        foreach (var module in responses)
        {
            // All is true when no stored id equals this MAC, so the negation skips repeats.
            if (!moduleIDs.All(m => m != module.MacAddress)) continue;
            
            moduleIDs.Add(module.MacAddress);
            OnModuleDiscovered(module);
        }

        var retVal = responses.Count > 0 ? FieldBusStatus.Success : FieldBusStatus.NoModulesFound;

        return retVal;
    }

    /// <summary>
    /// Uses its own socket bound to this address, so the parallel calls do not touch the UdpClient
    /// field. Cards without a six-byte physical address are skipped, because that MAC goes into the
    /// secure scan and becomes the module's PcMacAddress.
    /// </summary>
    private void SendScanMessage(NetworkInterface ni, UnicastIPAddressInformation uip,
        List<Modules.HICPModule> responses)
    {
        byte[] networkcardMac = null;

        var macBytes = ni.GetPhysicalAddress().GetAddressBytes();
        if (macBytes.Length != 6)
            return;

        networkcardMac = macBytes;

        var localEp = new IPEndPoint(uip.Address, Port);

        try
        {
            using var udpClient = new UdpClient()
            {
                EnableBroadcast = true,
                Client =
                {
                    ReceiveTimeout = TimeOut,
                    SendTimeout = TimeOut,
                },
            };

            udpClient.Client.Bind(localEp);
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

            //Construct messages
            var scanMessage = new HICP.ModuleScan();
            var shicpScan = new SHICP.ModuleScan(networkcardMac);

            //Send message
            var remoteEp = new IPEndPoint(IPAddress.Broadcast, Port);

            var data = scanMessage.GetBytes();
            var shicpData = shicpScan.GetBytes();


            // The plain scan and the secure scan go out one after the other from the same socket;
            // the byte count from Send is not checked.
            var count = udpClient.Send(data, data.Length, remoteEp);
            udpClient.Send(shicpData, shicpData.Length, remoteEp);

            var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

            using var stopWatchTimeOut = new CancellationTokenSource(TimeOut);

            var messageBuilder = new TorrelioMessageBuilder();

            // Unlike SendData, this loop keeps collecting replies until the deadline and does not
            // stop at the first one. A Receive timeout throws, which ends the loop through the
            // catch below.
            do
            {
                var retVal = udpClient.Receive(ref remoteEndPoint);

                if (remoteEndPoint.Address.Equals(uip.Address))
                    continue;

                var response = messageBuilder.BuildhicpMessageResponse(TorrelioCommandEnum.Scan, retVal);

                if (response == null)
                    continue;

                Modules.HICPModule module = null;

                // A plain reply becomes an HICPModule. A secure reply becomes an SHICPModule that
                // also keeps the card MAC for later authenticated commands. Both record the local
                // address as their network card address.
                if (response is HICP.ModuleScanResponse scanResponse)
                {
                    module = new Modules.HICPModule(scanResponse, uip.Address) { NetworkCardName = ni.Description };
                }
                else if (response is SHICP.ModuleScanResponse shicpScanResponse)
                {
                    module = new Modules.SHICPModule(shicpScanResponse, uip.Address)
                        { NetworkCardName = ni.Description, PcMacAddress = networkcardMac };
                }

                if (module != null)
                    lock (responses)
                        responses.Add(module);
            } while (!stopWatchTimeOut.IsCancellationRequested);
        }
        catch
        {
            LoggingManager.LogError("Failed to get valid response from HICP module");
        }
    }
}

internal class TorrelioMessageBuilder
{
    /// <summary>
    /// Returns null for empty data and for replies that do not fit the command. Scan replies must
    /// pass IsDataValid, configuration replies are always accepted, wink replies only in secure
    /// form, and seed replies are parsed whatever their first byte.
    /// </summary>
    public HicpMessageResponse BuildhicpMessageResponse(TorrelioCommandEnum commandSent,
        byte[] messageBytes)
    {
        if (messageBytes == null || messageBytes.Length < 1)
            return null;

        var isShicpResponse = IsShicpResponse(messageBytes);

        switch (commandSent)
        {
            case TorrelioCommandEnum.Scan:
                if (isShicpResponse)
                {
                    var shicpScanResponse = new SHICP.ModuleScanResponse(messageBytes);
                    if (shicpScanResponse.IsDataValid)
                    {
                        return shicpScanResponse;
                    }
                }
                else
                {
                    var scanResponse = new HICP.ModuleScanResponse(messageBytes);
                    if (scanResponse.IsDataValid)
                    {
                        return scanResponse;
                    }
                }

                break;
            case TorrelioCommandEnum.Configure:
                return isShicpResponse
                    ? new SHICP.ModuleConfigurationResponse(messageBytes)
                    : new HICP.ModuleConfigurationResponse(messageBytes);
            case TorrelioCommandEnum.Wink:
                if (isShicpResponse)
                    return new SHICP.ShicpWinkResponse(messageBytes);
                break;
            case TorrelioCommandEnum.RequestSeed:
                var authChallengeResponse = new SHICP.AuthChallengeResponse(messageBytes);
                if (authChallengeResponse.IsDataValid)
                {
                    return authChallengeResponse;
                }

                break;
        }

        return null;
    }

    private bool IsShicpResponse(byte[] messageBytes)
    {
        // A first byte of 0xC1 marks a secure datagram; any other value is treated as plain HICP.
        return messageBytes[0] == 0xC1;
    }
}

/// <summary>
/// Fields shared by both scan response classes. IsDataValid decides whether the builder keeps a
/// scan reply.
/// </summary>
internal abstract class ScanResponse : HicpMessageResponse
{
    protected ScanResponse(byte[] messageBytes) : base(messageBytes)
    {
    }

    public IPAddress Dns2 { get; set; }
    public IPAddress Dns1 { get; set; }
    public string HostName { get; set; }
    public bool IsPasswordEnabled { get; set; }
    public bool IsDHCPEnabled { get; set; }
    public IPAddress Gateway { get; set; }
    public IPAddress SubnetMask { get; set; }
    public IPAddress IpAddress { get; set; }
    public string MacAddress { get; set; }
    public Version ModuleVersion { get; set; }
    public string FieldBusModuleType { get; set; }
    public Version ProtocolVersion { get; set; }
    public bool IsDataValid { get; set; }
}
