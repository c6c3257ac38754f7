/*
 * Runs a diagnostic Ethernet link to a drive module. UDP discovery, broadcast or aimed at one
 * address, raises DeviceDiscovered for each valid discovery reply from another host.
 * SetupCommunications opens a session over UDP to get a session handle, then opens TCP, connects
 * with that handle and configures the drive-data session. SendAndReceiveOptibus and
 * SendAndReceiveModbus wrap each message in an Ethernet command with the handle and a sequence
 * number, exchange it through WriteTcp and unpack the reply, reconnecting first when
 * IsEthernetConnected reports no link. IsEthernetConnected caches its answer for two seconds, and
 * files go to the module separately over FTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation3;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper;
using BelsaBex.Communications.Messages.EthernetWrapper.Commands;
using BelsaBex.Communications.Messages.EthernetWrapper.Commands.DataClasses;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Comms;

/// <summary>
/// Base Class for all Ethernet Adapters
/// </summary>
internal class EthernetAdapter
    : IEthernetStream
{
    /// <summary>
    /// OptibusTimeout, the low-water limit and the max delay only go into the session configuration
    /// command, and MessageTimeOut and SessionTimeOut into the open-session request. The other
    /// values are milliseconds used here for timeouts and polling, and ProtocolPortNumber is used
    /// for every UDP and TCP endpoint and for the port checks.
    /// </summary>
    private const int OptibusTimeout = 500;
    private const int EthernetLowWaterLimit = 0;
    private const int EthernetMaxDelay = 0;
    private const int CheckConnectionInterval = 2000;
    private const int ProtocolPortNumber = 47850;
    private const int MessageTimeOut = 5000;
    private const int SessionTimeOut = 30000;
    private const int SocketSendTimeout = 5500;
    private const int SocketReceiveTimeout = 5500;

    /// <summary>
    /// The builders are shared by every call, so the discovery, session and data exchanges all
    /// encode and decode through the same instances.
    /// </summary>
    private readonly EthernetMessageBuilder _ethernetMessageBuilder = new();
    private readonly OptibusMessageBuilder _optibusBuilder = new();
    private readonly ModbusFactory _modbusBuilder = new();
    /// <summary>
    /// MinValue puts the first check outside the two-second cache window, so the first call on a
    /// live client always polls the socket.
    /// </summary>
    private DateTime _ethernetLastChecked = DateTime.MinValue;
    private IPAddress _clientIpAddress;
    private bool _isEthernetConnected;
    private IPAddress _peerIpAddress;
    /// <summary>
    /// Passed by reference into the data-packet builders, which can change it, and reset to 0 each
    /// time a drive-data session is configured.
    /// </summary>
    private ushort _sequenceNumber;
    /// <summary>
    /// Set from the open-session reply and set back to 0 whenever opening a session fails; every
    /// TCP command carries it.
    /// </summary>
    private uint _sessionHandle;
    private TcpClient _tcpClient;
    private NetworkStream _tcpStream;
    /// <summary>
    /// Reused for every TCP read and reallocated in WriteTcp only when BufferSize differs from
    /// _lastBufferSize.
    /// </summary>
    private byte[] _receiveBuffer = Array.Empty<byte>();
    private int _lastBufferSize;

    /// <summary>
    /// Max buffer size
    /// </summary>
    private int BufferSize => Gen3DriveMaster.MaxResponseSize + 256;

    /// <inheritdoc/>
    public EthernetAdapter() => _sequenceNumber = new ushort();

    /// <inheritdoc/>
    public string ClientIp
    {
        // Yields null until a valid address has been stored, which the null and empty checks
        // elsewhere rely on.
        get => _clientIpAddress?.ToString();
        set
        {
            // An invalid string is ignored, so the previously stored address stays in effect.
            if (EthernetConnection.IsIpAddressValid(value, out IPAddress ipAddress))
            {
                _clientIpAddress = ipAddress;
            }
        }
    }

    /// <inheritdoc/>
    public string PeerIp
    {
        get => _peerIpAddress?.ToString();
        set
        {
            if (EthernetConnection.IsIpAddressValid(value, out IPAddress ipAddress))
            {
                _peerIpAddress = ipAddress;
            }
        }
    }

    /// <inheritdoc/>
    public event EventHandler<EthernetDeviceDiscoveredEventArgs> DeviceDiscovered;

    /// <inheritdoc/>
    public event FileTransferProgress TransferProgress;

    /// <inheritdoc/>
    ~EthernetAdapter() => Disconnect();

    /// <inheritdoc/>
    public async Task DiscoverEthernetDevicesAsync(CancellationToken externalToken, string targetIpString = null)
    {
        // A broadcast listens for 5500 ms to gather replies from many devices, while a directed
        // query waits at most 1000 ms.
        TimeSpan timeOut;
        if (string.IsNullOrEmpty(targetIpString))
        {
            targetIpString = "255.255.255.255"; //Broadcast Address
            timeOut = TimeSpan.FromMilliseconds(SocketSendTimeout);
        }
        else
        {
            timeOut = TimeSpan.FromMilliseconds(1000);
        }

        // The client address is needed to bind the socket and is written into the discovery
        // request.
        if (string.IsNullOrEmpty(ClientIp))
        {
            throw new ArgumentException("Client IP cannot be empty or null", nameof(ClientIp));
        }

        if (!EthernetConnection.IsIpAddressValid(targetIpString, out IPAddress targetIpAddress))
        {
            throw new ArgumentException("Target IP is not valid", nameof(targetIpString));
        }

        byte[] targetIpBytes = targetIpAddress.GetAddressBytes();

        //if it is a specific IP(not broadcast) we will listen for the response
        bool waitForResponse = targetIpBytes[3] != 255;

        // Waits up to 5500 ms for other UDP listeners to leave the protocol port; if the port
        // stays busy it only logs, so the Bind below may then fail.
        CheckPort(true);

        UdpClient udp = new UdpClient();
        try
        {
            udp.EnableBroadcast = true;
            udp.Client.SendTimeout = SocketSendTimeout;
            udp.Client.ReceiveTimeout = SocketReceiveTimeout;

            try
            {
                // Binding to the chosen local address on the protocol port makes the broadcast
                // leave through that interface and lets replies sent to that port reach this
                // socket.
                udp.Client.Bind(new IPEndPoint(_clientIpAddress, ProtocolPortNumber));
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError($"Could not bind to {_clientIpAddress}");
                throw;
            }
            Cmd0001DiscoverySend discoverySend = _ethernetMessageBuilder.Discovery(ClientIp, ProtocolPortNumber);

            try
            {
                await udp.SendAsync(discoverySend.PayLoad.ToArray(), discoverySend.PayLoad.Count, targetIpString, ProtocolPortNumber).ConfigureAwait(false);
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Cannot send discovery message");
                throw;
            }

            // The listening window is linked with the caller's token, so either the timeout or the
            // external cancellation ends the loop.
            CancellationTokenSource cts = new CancellationTokenSource(timeOut);
            try
            {
                using CancellationTokenSource linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, externalToken);
                while (true)
                {
                    try
                    {
                        UdpReceiveResult result = await udp.ReceiveAsync(linkedToken.Token).ConfigureAwait(false);
                        // This turns a cancellation that arrived during the receive into the
                        // exception handled below, which ends the loop.
                        linkedToken.Token.ThrowIfCancellationRequested();
                        // Datagrams from the local address, such as the echo of this host's own
                        // broadcast, are skipped.
                        if (!result.RemoteEndPoint.Address.Equals(_clientIpAddress))
                        {
                            OptibusEthernetReceive msg =
                             _ethernetMessageBuilder.BuildEthernetMessage(result.Buffer, out EthernetBuilderStatus status, out _);

                            // Only a buffer holding exactly one valid message is used; anything
                            // else is dropped silently.
                            if (status == EthernetBuilderStatus.OneValidMessage)
                            {
                                if (msg is Cmd0001DiscoveryReceive discoveryData)
                                {
                                    EthernetDeviceInfo deviceInfo = DiscoveredEventArgsToEthernetDeviceInfo(discoveryData, _clientIpAddress);
                                    DeviceDiscovered?.Invoke(this, new EthernetDeviceDiscoveredEventArgs(deviceInfo));
                                }
                            }
                        }

                        // For a directed query, any datagram from the target ends the search, even
                        // one that did not decode as a discovery reply.
                        if (waitForResponse && result.RemoteEndPoint.Address.Equals(targetIpAddress))
                        {
                            break;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A timeout or external cancellation ends discovery normally; the caller
                        // gets no exception.
                        break;
                    }
                    catch
                    {
                        // Other receive errors are logged and rethrown after the finally blocks
                        // dispose the token source and the socket.
                        BelsaBexCommunicationsLogger.LogError("Error receiving discovery information");
                        throw;
                    }
                }
            }
            finally
            {
                cts.Dispose();
            }
        }
        finally
        {
            udp.Dispose();
        }
    }

    private EthernetDeviceInfo DiscoveredEventArgsToEthernetDeviceInfo(Cmd0001DiscoveryReceive discoveryData, IPAddress clientIp)
    {
        return new EthernetDeviceInfo(discoveryData, clientIp);
    }

    /// <summary>
    /// Polls the listener table every 250 ms while any listener holds the protocol port. The token
    /// source serves only as a 5500 ms deadline.
    /// </summary>
    private static void CheckPort(bool isUdp)
    {
        try
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Select followed by Any(b => b) is true when at least one active listener uses the
            // protocol port.
            bool portExists = (isUdp ? ipGlobalProperties.GetActiveUdpListeners() : ipGlobalProperties.GetActiveTcpListeners()).Select(udp => udp.Port == ProtocolPortNumber).Any(b => b);

            using CancellationTokenSource cts = new CancellationTokenSource(SocketSendTimeout);
            while (portExists)
            {
                portExists = (isUdp ? ipGlobalProperties.GetActiveUdpListeners() : ipGlobalProperties.GetActiveTcpListeners()).Select(udp => udp.Port == ProtocolPortNumber).Any(b => b);
                // Once the deadline passes this throws, and the catch below turns that into a log
                // entry, so the method returns either way.
                cts.Token.ThrowIfCancellationRequested();
                Thread.Sleep(250);
            }
        }
        catch (OperationCanceledException)
        {
            // A busy port is only logged, and the caller continues as if the port were free.
            BelsaBexCommunicationsLogger.LogError($"Cannot use port {ProtocolPortNumber}, already in use");
        }
    }

    /// <inheritdoc/>
    public async Task SetupCommunications(CancellationToken token)
    {
        // The UDP session must be opened first because its session handle is what the TCP connect
        // and configure commands carry.
        CheckPort(true);

        await OpenSessionOnUdp().ConfigureAwait(false);

        CheckPort(false);

        if (await CreateTcpClient().ConfigureAwait(false))
        {
            //opened session ok
        }
        else
        {
            // The half-built TCP client is torn down before throwing, so IsEthernetConnected sees
            // no client and the next send starts setup again.
            DestroyTcpClient();
            throw new OpenCommsException("Cannot connect");
        }
    }

    private async Task OpenSessionOnUdp()
    {
        // The request carries the message and session timeouts and this machine's name.
        Cmd0003OpenSessionSend openSessionMsg = _ethernetMessageBuilder.OpenSession(MessageTimeOut, SessionTimeOut,
            Environment.MachineName);
        using UdpClient udp = new UdpClient(PeerIp, ProtocolPortNumber);
        udp.EnableBroadcast = true;
        udp.Client.SendTimeout = SocketSendTimeout;
        udp.Client.ReceiveTimeout = SocketReceiveTimeout;
        // Receive overwrites this endpoint with the sender's address. It blocks up to the 5500 ms
        // receive timeout and raises a SocketException when nothing arrives, which is logged with
        // its error code.
        IPEndPoint listenEndPoint = new IPEndPoint(IPAddress.Any, ProtocolPortNumber);
        byte[] udpRxMessage;
        try
        {
            await udp.SendAsync(openSessionMsg.PayLoad.ToArray(), openSessionMsg.PayLoad.Count).ConfigureAwait(false);
            udpRxMessage = udp.Receive(ref listenEndPoint);
        }
        catch (SocketException ex)
        {
            BelsaBexCommunicationsLogger.LogError("Cannot setup diagnostics connection with {PeerIp} ({SocketErrorCode})", PeerIp, ex.SocketErrorCode);
            throw;
        }
        catch
        {
            BelsaBexCommunicationsLogger.LogError("Cannot setup diagnostics connection with {PeerIp}", PeerIp);
            throw;
        }

        OptibusEthernetReceive rxMsg = _ethernetMessageBuilder.BuildEthernetMessage(udpRxMessage, out EthernetBuilderStatus status, out _);

        // Success needs exactly one valid message that is an open-session reply; only that reply
        // supplies a session handle.
        if (status == EthernetBuilderStatus.OneValidMessage)
        {
            if (rxMsg is Cmd0003OpenSessionReceive openSessionResponse)
            {
                _sessionHandle = openSessionResponse.SessionHandle;
                return;
            }
        }

        // An acknowledgement instead of a session reply is always a failure, even with status
        // Success, because no handle came back. The status only picks the message of the
        // exception.
        if (rxMsg is AckReceive ack)
        {
            switch (ack.Status)
            {
                case AckStatus.Success:
                case AckStatus.MessageValidationError:
                case AckStatus.UnknownMessage:
                case AckStatus.SessionValidation:
                case AckStatus.DriveDataBufferFull:
                case AckStatus.ResourceNotAvailable:
                case AckStatus.SecondaryProtocolActive:
                    _sessionHandle = 0;
                    throw new OpenCommsException("Cannot open ethernet connection");

                case AckStatus.SessionActive:
                    _sessionHandle = 0;
                    throw new OpenCommsException("Another device is connected to this ethernet module");

                case AckStatus.DiagnosticsNotSupported:
                    _sessionHandle = 0;
                    throw new OpenCommsException("Diagnostic communications Not Supported");

                case AckStatus.DiagnosticsDisabled:
                    _sessionHandle = 0;
                    throw new OpenCommsException("Diagnostic communications disabled");

                default:
                    _sessionHandle = 0;
                    throw new OpenCommsException("Cannot open ethernet connection");
            }
        }

        // Any other reply, including a buffer that did not decode, also fails with the handle
        // cleared.
        _sessionHandle = 0;
        throw new OpenCommsException("Cannot open ethernet connection");
    }

    /// <summary>
    /// Runs a two-step handshake, a connect with the session handle and then the drive-data session
    /// configuration. A rejected or unexpected reply returns false, while socket failures in the
    /// TcpClient constructor or WriteTcp propagate as exceptions.
    /// </summary>
    private async Task<bool> CreateTcpClient()
    {
        // Any earlier connection is closed first so only one client and stream are held at a time.
        DestroyTcpClient();
        _tcpClient = new TcpClient(PeerIp, ProtocolPortNumber)
        {
            Client = { SendTimeout = SocketSendTimeout, ReceiveTimeout = SocketReceiveTimeout }
        };
        _tcpStream = _tcpClient.GetStream();

        bool canConnect = true;

        Cmd0004ConnectSend connectMsg = _ethernetMessageBuilder.Connect(_sessionHandle);
        OptibusEthernet message = await WriteTcp(connectMsg).ConfigureAwait(false);
        if (message is Cmd0004ConnectReceive response)
        {
            if (response.Status == AckStatus.Success)
            {
                //We can configure Session (Mostly used to setup protocol used)

                Cmd0101ConfigDriveDataSessionSend configureSessionMsg = _ethernetMessageBuilder.ConfigureDriveDataSession(_sessionHandle,
                    OptibusTimeout, EthernetLowWaterLimit, EthernetMaxDelay);
                //Write Session Configure Command
                message = await WriteTcp(configureSessionMsg).ConfigureAwait(false);
                if (message is Cmd0101ConfigDriveDataSessionReceive sessionMsgResponse)
                {
                    if (sessionMsgResponse.Status == AckStatus.Success)
                    {
                        // Sequence numbering restarts at 0 for each newly configured session.
                        _sequenceNumber = 0;
                    }
                    else
                    {
                        canConnect = false;
                    }
                }
                else
                {
                    canConnect = false;
                }
            }
            else
            {
                //We cannot connect
                canConnect = false;
            }
        }
        else
        {
            //Cannot get a connection
            canConnect = false;
        }

        return canConnect;
    }

    /// <summary>
    /// The stream is closed before its client. Nulling both fields is what IsEthernetConnected and
    /// Disconnect read as no connection.
    /// </summary>
    private void DestroyTcpClient()
    {
        _tcpStream?.Close();
        _tcpStream?.Dispose();
        _tcpStream = null;

        _tcpClient?.Close();
        _tcpClient?.Dispose();
        _tcpClient = null;
    }

    /// <inheritdoc/>
    public async Task<IOptibusMessageReceive> SendAndReceiveOptibus
        (OptibusMessageAscii optibusMessageToSend, CancellationToken token)
    {
        // The connection is reopened lazily, so the first send after a drop or timeout runs the
        // whole setup again.
        if (!await IsEthernetConnected().ConfigureAwait(false))
        {
            await SetupCommunications(token).ConfigureAwait(false);
        }

        //Send Optibus Message
        ushort currentSequenceNumber = _sequenceNumber;
        // The builder receives _sequenceNumber by reference and can change it, so the value
        // captured just above is kept to find this request's reply among the returned packets.
        Cmd0102DriveDataPacketSend driveDataPacketMsg = _ethernetMessageBuilder.SendOptibusMessageToDrive(_sessionHandle, 0, optibusMessageToSend, ref _sequenceNumber);
        OptibusEthernet message = await WriteTcp(driveDataPacketMsg).ConfigureAwait(false);

        if (message is not Cmd0102DriveDataPacketReceive msgResponse)
        {
            if (message is AckReceive ack)
            {
                // An UnknownMessage acknowledgement is reported as a generation mismatch with
                // arguments 2 and 3; any other wrong reply becomes NoResponseException.
                if (ack.Status == AckStatus.UnknownMessage)
                {
                    throw new GenerationMisMatchException(2, 3);
                }
            }

            throw new NoResponseException("wrong response");
        }

        if (msgResponse.PackData == null || msgResponse.PackData.Length == 0)
        {
            throw new NoResponseException("no data");
        }

        // A good exchange counts as a connection check, so IsEthernetConnected skips polling for
        // the next two seconds.
        _ethernetLastChecked = DateTime.UtcNow;
        _isEthernetConnected = true;
        // A reply can hold several packets. The first one whose sequence number matches the
        // request is decoded, and null is returned if none matches.
        foreach (DriveDataPacket data in msgResponse.PackData)
        {
            if (data.SequenceNumber == currentSequenceNumber)
            {
                return _optibusBuilder.BuildOptibusMessage(data.OptibusMessageBytes, optibusMessageToSend.Generation);
            }
        }

        return null;
    }

    /// <inheritdoc/>
    public async Task<ModbusMessageReceive> SendAndReceiveModbus(ModbusMessageSend modbusMessage,
        CancellationToken token)
    {
        if (!await IsEthernetConnected().ConfigureAwait(false))
        {
            await SetupCommunications(token).ConfigureAwait(false);
        }

        // Unlike the Optibus path, no sequence number is kept for matching; the reply's single
        // packet is decoded directly, and the connection cache is not refreshed.
        Cmd0104DriveDataPacketModbusSend modbusDataPacketMsg = _ethernetMessageBuilder.SendModbusMessageToDrive(_sessionHandle, 0, modbusMessage, ref _sequenceNumber);
        OptibusEthernet response = await WriteTcp(modbusDataPacketMsg).ConfigureAwait(false);

        if (response is not Cmd0104DriveDataPacketModbusReceive msgResponse)
        {
            if (response is AckReceive ack)
            {
                if (ack.Status == AckStatus.UnknownMessage)
                {
                    // The mismatch arguments are 3 and 2 here, the reverse of the Optibus path.
                    throw new GenerationMisMatchException(3, 2);
                }
            }

            throw new Exception("wrong response?");
        }
        else
        {
            return _modbusBuilder.BuildModbusMessage(msgResponse.PacketData.OptibusMessageBytes);
        }
    }

    /// <inheritdoc/>
    public async Task Disconnect()
    {
        // A disconnect command is sent only when the link checks as connected, and its reply or
        // failure is ignored.
        if (await IsEthernetConnected().ConfigureAwait(false))
        {
            Cmd0005DisconnectSend disconnectMsg = _ethernetMessageBuilder.Disconnect(_sessionHandle);

            try
            {
                OptibusEthernet message = await WriteTcp(disconnectMsg).ConfigureAwait(false);
                _ = message is Cmd0005DisconnectReceive;
            }
            catch
            {
                //Swallow this exception
            }
        }

        //Destroy TCP Connections even if we get response for disconnect
        DestroyTcpClient();

        // With the client already gone, this call returns false at its first check and changes no
        // state.
        _ = await IsEthernetConnected().ConfigureAwait(false);
    }

    /// <summary>
    /// Sends one command and returns one decoded reply. _tcpStream must already be set by
    /// CreateTcpClient.
    /// </summary>
    private async Task<OptibusEthernet> WriteTcp(OptibusEthernet msg)
    {
        // The write and the read each get a separate one-second cancellation deadline.
        TimeSpan timeOut = TimeSpan.FromSeconds(1);
        CancellationTokenSource writeCancelSource = new CancellationTokenSource(timeOut);
        try
        {
            // The stream's own read timeout is set to 5000 ms on every call.
            _tcpStream.ReadTimeout = MessageTimeOut;
            try
            {
                await _tcpStream.WriteAsync(msg.PayLoad.ToArray(), 0, msg.PayLoad.Count, writeCancelSource.Token)
                    .ConfigureAwait(false);
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Cannot send message to {PeerIp}", PeerIp);
                throw;
            }

            CancellationTokenSource readCancelSource = new CancellationTokenSource(timeOut);
            int numBytesReceived;
            try
            {
                // On the first call _lastBufferSize is 0, so the buffer is allocated here and kept
                // after that.
                if (BufferSize != _lastBufferSize)
                {
                    _receiveBuffer = new byte[BufferSize];
                    _lastBufferSize = BufferSize;
                }

                try
                {
                    // A reply split over several TCP segments is read on until its header and the
                    // length it declares have arrived, then handed to the builder whole.
                    numBytesReceived = await _tcpStream
                        .ReadAsync(_receiveBuffer, 0, _receiveBuffer.Length, readCancelSource.Token)
                        .ConfigureAwait(false);
                    int numBytesRead = numBytesReceived;
                    // Reading stops at end of stream (a read of 0), a full buffer, or the declared
                    // length. For example, 10 bytes first ask for 16; once 16 bytes have arrived
                    // with 0x05 at index 15, reading continues up to 21.
                    while (numBytesRead > 0 && numBytesReceived < _receiveBuffer.Length
                           && numBytesReceived < GetDeclaredMessageLength(_receiveBuffer, numBytesReceived))
                    {
                        numBytesRead = await _tcpStream
                            .ReadAsync(_receiveBuffer, numBytesReceived, _receiveBuffer.Length - numBytesReceived, readCancelSource.Token)
                            .ConfigureAwait(false);
                        numBytesReceived += numBytesRead;
                    }
                }
                catch (IOException)
                {
                    // An I/O failure on the stream is reported as a lost connection.
                    BelsaBexCommunicationsLogger.LogError("Lost connection to {PeerIp}", PeerIp);
                    throw new LostConnectionException();
                }
                catch (OperationCanceledException)
                {
                    // The one-second read deadline expiring, even partway through a multi-read
                    // reply, is reported as no response.
                    throw new NoResponseException($"Ethernet module had no response");
                }
                catch
                {
                    BelsaBexCommunicationsLogger.LogError("Cannot read message from {PeerIp}", PeerIp);
                    throw;
                }

                // Only the bytes actually received are copied, so the builder never sees stale
                // data from earlier replies left in the shared buffer.
                byte[] receivedBytes = GetSubArray(_receiveBuffer, numBytesReceived);

                // The builder's status and leftover bytes are discarded, so callers judge the
                // reply only by the type of the returned message.
                return _ethernetMessageBuilder
                    .BuildEthernetMessage(receivedBytes,
                        out EthernetBuilderStatus _,
                        out byte[] _);
            }
            finally
            {
                readCancelSource?.Dispose();
            }
        }
        finally
        {
            writeCancelSource?.Dispose();
        }
    }

    /// <summary>
    /// Checks cheapest first: missing client or stream, then invalid addresses, then the cache, and
    /// only then socket polls and a session-status exchange.
    /// </summary>
    private async Task<bool> IsEthernetConnected()
    {
        if (_tcpClient == null)
        {
            return false;
        }

        if (_tcpStream == null)
        {
            return false;
        }

        //Check if ethernet addresses are valid
        if (!EthernetConnection.IsIpAddressValid(ClientIp, out IPAddress _))
        {
            return false;
        }

        if (!EthernetConnection.IsIpAddressValid(PeerIp, out IPAddress _))
        {
            return false;
        }

        // Within 2000 ms of the last check the stored flag is returned without traffic. A check
        // made 1500 ms ago returns it unchanged, one made 2500 ms ago polls again.
        TimeSpan timeFromLastCheck = DateTime.UtcNow - _ethernetLastChecked;
        if (timeFromLastCheck.TotalMilliseconds <= CheckConnectionInterval)
        {
            return _isEthernetConnected;
        }

        try
        {
            // A socket that reads as readable with no bytes waiting usually means the peer closed
            // the connection. Here hasData is true when nothing is waiting, so that case returns
            // false.
            bool success = _tcpClient.Client.Poll(1000, SelectMode.SelectRead);
            bool hasData = _tcpClient.Client.Available == 0;
            bool canWrite = _tcpClient.Client.Poll(1000, SelectMode.SelectWrite);
            if (success && hasData)
            {
                return false;
            }

            _isEthernetConnected = canWrite;

            //Check if Session is Active Too
            if (_isEthernetConnected)
            {
                // A writable socket is not enough; the module must also report its primary
                // protocol session as active.
                Cmd0103DriveDataSessionStatusSend sendMsg = _ethernetMessageBuilder.DriveDataSessionStatus(_sessionHandle);
                OptibusEthernet message = await WriteTcp(sendMsg).ConfigureAwait(false);
                if (message is Cmd0103DriveDataSessionStatusReceive response)
                {
                    _isEthernetConnected = response.ModulePrimaryProtocolStatus.HasFlag(PrimaryProtocolStatus.SessionActive);
                }
                else
                {
                    _isEthernetConnected = false;
                }
            }

            return _isEthernetConnected;
        }
        catch
        {
            // Any failure, including exceptions from WriteTcp during the status exchange, is
            // logged and reported as not connected.
            BelsaBexCommunicationsLogger.LogError("Error: Cannot poll " + PeerIp);
            return false;
        }
        finally
        {
            // Every path that gets past the cache check stamps the time, starting a new two-second
            // cache window.
            _ethernetLastChecked = DateTime.UtcNow;
        }
    }

    /// <inheritdoc/>
    public void TransferDataFtp(string userName, string password, System.IO.Stream fileStream, string filePathOnModule)
    {
        // FTP goes straight to the peer address, so a valid PeerIp is required even when no
        // session is open.
        if (string.IsNullOrEmpty(PeerIp) || _peerIpAddress == null)
        {
            throw new ArgumentNullException(nameof(PeerIp));
        }

        try
        {
            using FtpClientOverrides.FtpClientSha256Login ftp = new FtpClientOverrides.FtpClientSha256Login(PeerIp, new NetworkCredential(userName, password));
            ftp.Connect();
            // An existing file at the path is overwritten, false means remote directories are not
            // created, and progress goes to OnUploadProgress.
            FluentFTP.FtpStatus status = ftp.UploadStream(fileStream,
                filePathOnModule,
                FluentFTP.FtpRemoteExists.Overwrite,
                false,
                OnUploadProgress);

            // The exceptions thrown for Failed and Skipped are caught by the general catch below,
            // which logs them and rethrows.
            switch (status)
            {
                case FluentFTP.FtpStatus.Failed:
                    throw new Exception("Write exception");

                case FluentFTP.FtpStatus.Skipped:
                    throw new Exception("Write exception");

                case FluentFTP.FtpStatus.Success:
                    break;
            }
        }
        catch (FluentFTP.Exceptions.FtpAuthenticationException)
        {
            // Bad credentials are turned into the library's AuthenticationException so callers can
            // tell them from transfer errors.
            BelsaBexCommunicationsLogger.LogError($"User name or password was incorrect for FTP connection");
            throw new AuthenticationException();
        }
        catch
        {
            BelsaBexCommunicationsLogger.LogError($"Error connecting or writing FTP");
            throw;
        }
    }

    private void OnUploadProgress(FluentFTP.FtpProgress obj)
    {
        // Forwards FluentFTP's progress value to any TransferProgress subscriber.
        TransferProgress?.Invoke(this, obj.Progress);
    }

    /// <summary>
    /// The length a reply declares: the 15-byte header, then its payload length (one byte, or 0x80
    /// plus the number of length bytes that follow) and the payload. Until the length bytes have
    /// arrived, the length known so far.
    /// </summary>
    private static int GetDeclaredMessageLength(byte[] buffer, int count)
    {
        // With fewer than 16 bytes the length byte at index 15 has not arrived, so only 16 bytes
        // are asked for.
        if (count < 16) return 16;
        int size = buffer[15];
        // Short form: a length byte of 0x05 gives 16 + 5 = 21 bytes.
        if ((size & 0x80) == 0) return 16 + size;
        int numLengthBytes = size & 0x7F;
        // Long form: 0x82 means two length bytes follow, so 18 bytes are needed before they can be
        // read.
        if (count < 16 + numLengthBytes) return 16 + numLengthBytes;
        size = 0;
        // Length bytes are read big-endian. With 0x01 and 0x2C after a 0x82, size is 300 and the
        // reply is 16 + 2 + 300 = 318 bytes.
        for (int i = 0; i < numLengthBytes; i++) size = size * 0x100 + buffer[16 + i];
        return 16 + numLengthBytes + size;
    }

    /// <summary>
    /// Returns an empty array for a null array, a count of zero or less, or a count larger than the
    /// array; otherwise it copies the first count bytes.
    /// </summary>
    private static byte[] GetSubArray(byte[] array, int count)
    {
        byte[] subArray = Array.Empty<byte>();

        if (array != null)
        {
            if (count > 0 && (array.Length >= count))
            {
                subArray = new byte[count];
                Array.Copy(array, subArray, count);
            }
        }

        return subArray;
    }

    /// <summary>
    /// Discovers all active and ethernet local ip addresses
    /// </summary>
    /// <returns>Collection of discovered ip</returns>
    public static string[] DiscoverLocalIpAddresses()
    {
        // Only interfaces that pass IsOperationalAndEthernet contribute, and each can give several
        // IPv4 addresses.
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(IsOperationalAndEthernet)
            .SelectMany(GetValidUnicastAddresses).ToArray();
    }

    private static IEnumerable<string> GetValidUnicastAddresses(NetworkInterface networkInterface)
    {
        // Only IPv4 unicast addresses are kept, because discovery and sessions here work with IPv4
        // endpoints.
        return networkInterface
            .GetIPProperties()
            .UnicastAddresses
            .Where(addressInfo => addressInfo.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(addressInfo => addressInfo.Address.ToString());
    }

    private static bool IsOperationalAndEthernet(NetworkInterface netInterface)
    {
        // An Unknown status counts as operational, and Wi-Fi adapters count as Ethernet for this
        // search.
        bool operational = netInterface.OperationalStatus is OperationalStatus.Up or OperationalStatus.Unknown;
        bool ethernet = netInterface.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211;
        return operational && ethernet;
    }
}
