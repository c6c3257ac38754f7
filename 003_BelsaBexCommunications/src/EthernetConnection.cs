/*
 * Carries Optibus and Modbus messages to one device over IP through an Ethernet adapter, and can
 * push a stream to the device with a user name and password. Connect runs a device search for the
 * peer on the client address, then sets up the adapter. Each send marks the link active or
 * inactive from its outcome, and a lost connection also raises the connection-lost notification.
 * SupportedGeneration starts with two flags and loses one whenever the adapter reports a
 * generation mismatch, and GetDetectedGenerationAsync returns whatever remains.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications;

internal class EthernetConnection : Connection
{
    private readonly IEthernetStream _enetHelper = new EthernetAdapter();
    private bool _connectionActive;
    private IProgress<ProgressModel>? _transFerProgressIndicator;
    private ProgressModel? _progress;

    public EthernetConnection(ConnectionSettings settings)
        : base(settings)
    {
        // Both addresses must pass IsIpAddressValid before the adapter is configured, so a bad
        // address fails at construction rather than at Connect.
        if (!IsIpAddressValid(settings.Address.ClientIpAddress, out _))
        {
            throw new ArgumentException("Client IP address is not valid");
        }
        if (!IsIpAddressValid(settings.Address.PeerIpAddress, out _))
        {
            throw new ArgumentException("Peer IP address is not valid");
        }
        _enetHelper.ClientIp = settings.Address.ClientIpAddress;
        _enetHelper.PeerIp = settings.Address.PeerIpAddress;
        SupportedGeneration = Generation.Two | Generation.Three;
        // Progress events from the adapter are routed to EnetHelperTransferProgress.
        _enetHelper.TransferProgress += EnetHelperTransferProgress;
    }

    public string? ConnectedClient => _enetHelper.ClientIp;

    public string? ConnectedPeer => _enetHelper.PeerIp;

    public override Task<Generation> GetDetectedGenerationAsync()
    {
        return Task.FromResult(SupportedGeneration);
    }

    //Connect to the device
    public sealed override async Task Connect()
    {
        // Returns at once while the last connect or send succeeded, so repeated calls from
        // ConnectionManager do not repeat discovery.
        if (IsActive())
        {
            return;
        }

        // The discovery result is not used. The link is marked active only after both the search
        // and the adapter setup complete, so a throw from either leaves it inactive.
        await (new CommsDeviceDiscoverer())
            .SearchForEthernetDevices(ConnectedClient!, CancellationToken.None, _enetHelper.PeerIp)
            .ConfigureAwait(false);

        await _enetHelper.SetupCommunications(CancellationToken.None).ConfigureAwait(false);
        _connectionActive = true;
    }

    //Disconnect from the device
    public sealed override Task Disconnect()
    {
        // The flag is cleared before the adapter disconnects, so IsActive reports false even if
        // the disconnect fails.
        _connectionActive = false;
        return _enetHelper.Disconnect();
    }

    public override async Task<IOptibusMessageReceive> SendAndReceiveAsync(OptibusMessageAscii messageToSend, CancellationToken token, int timeOut = 0)
    {
        if (messageToSend == null)
        {
            throw new ArgumentNullException(nameof(messageToSend));
        }

        if (!await IsGenerationSupportedAsync(messageToSend))
        {
            throw new DeviceNotSupportedOnCommsLinkException();
        }

        // This class's AddStartFlag returns the message unchanged.
        messageToSend = AddStartFlag(messageToSend);
        try
        {
            var response = await _enetHelper.SendAndReceiveOptibus(messageToSend, token).ConfigureAwait(false);
            _connectionActive = response != null;
            // A null response throws NoResponseException, which the final catch also sees and
            // rethrows after clearing the flag.
            if (response == null)
            {
                throw new NoResponseException();
            }

            return response;
        }
        catch (GenerationMisMatchException)
        {
            // Clearing the bit with value 2 removes only Generation.Two from the flags.
            SupportedGeneration = SupportedGeneration & ~(Generation)2;
            throw;
        }
        catch (LostConnectionException)
        {
            // Only a lost connection raises the notification. Every other failure except a
            // generation mismatch just clears the active flag.
            _connectionActive = false;
            InvokeConnectionLost();
            throw;
        }
        catch
        {
            _connectionActive = false;
            throw;
        }
    }

    public override async Task<ModbusMessageReceive> SendAndReceiveAsync(ModbusMessageSend messageToSend, CancellationToken token, int timeOut = 0)
    {
        if (messageToSend == null)
        {
            throw new ArgumentNullException(nameof(messageToSend));
        }

        // Modbus sends skip the generation check and start flag used for Optibus, but handle
        // responses and failures the same way.
        try
        {
            var response = await _enetHelper.SendAndReceiveModbus(messageToSend, token).ConfigureAwait(false);
            _connectionActive = response != null;
            if (response == null)
            {
                throw new NoResponseException();
            }

            return response;
        }
        catch (GenerationMisMatchException)
        {
            // Clearing the bit with value 4 removes only that flag from SupportedGeneration.
            SupportedGeneration = SupportedGeneration & ~(Generation)4;
            throw;
        }
        catch (LostConnectionException)
        {
            _connectionActive = false;
            InvokeConnectionLost();
            throw;
        }
        catch
        {
            _connectionActive = false;
            throw;
        }
    }

    public override bool IsActive()
    {
        return _connectionActive;
    }

    protected override OptibusMessageAscii AddStartFlag(OptibusMessageAscii msgToSend)
    {
        return msgToSend;
    }

    public static bool IsIpAddressValid(string ipString, out IPAddress? ipAddress)
    {
        ipAddress = null;

        if (string.IsNullOrEmpty(ipString))
        {
            return false;
        }

        // Requiring exactly three dots keeps out IPv6 text and shortened IPv4 forms with fewer
        // parts, which TryParse alone would accept.
        if (ipString.Count(c => c == '.') != 3)
        {
            return false;
        }

        return IPAddress.TryParse(ipString, out ipAddress);
    }

    /// <summary>
    ///     Transfer a block of data in the form of a stream onto the network device
    /// </summary>
    /// <param name="progress"> Interface to IProgressModel used to inform the user of the progress. This one uses percentages</param>
    /// <param name="userName">Name to login under - This must match what the device is expecting</param>
    /// <param name="password">Password to login - this must be expected by the device</param>
    public void TransferDataStream(Stream streamToTransfer, string filePath, IProgress<ProgressModel> progress, string userName, string password)
    {
        // The indicator and a fresh model are stored before the transfer starts, since the
        // progress handler reports nothing while either is null.
        _transFerProgressIndicator = progress;
        _progress = new ProgressModel();
        _enetHelper.TransferDataFtp(userName, password, streamToTransfer, filePath);
    }

    private void EnetHelperTransferProgress(object sender, double percentage)
    {
        if (_transFerProgressIndicator == null)
        {
            return;
        }

        if (_progress == null)
        {
            return;
        }

        _progress.Minimum = 0;
        _progress.Maximum = 100;
        // The percentage is truncated, e.g. 42.7 becomes 42, and the same model instance is
        // updated and reported each time.
        _progress.Current = (int)percentage;
        _transFerProgressIndicator.Report(_progress);
    }
}
