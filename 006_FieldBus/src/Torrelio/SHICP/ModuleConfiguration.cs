namespace FieldBus.Torrelio.SHICP;

using System.Collections.Generic;
using System.Net;
using System.Text;

/// <summary>
///     Contains the data and functionality needed to configure a SHICP module's network settings.
/// </summary>
internal class ModuleConfiguration : IHicpMessage
{
    /// <summary>
    /// Used only as the key for the challenge hash; it is never written into the payload.
    /// </summary>
    private readonly string _currentPassword;
    private readonly byte[] _moduleMacAddress;
    private readonly byte[] _pcMacAddressBytes;
    private byte[] _configureBytes;
    private ShicpPayload _payload;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModuleConfiguration" /> class.
    /// </summary>
    /// <param name="challengeBytes">The challenge bytes.</param>
    /// <param name="newIp">The new IP.</param>
    /// <param name="newSubnetMask">The new subnet mask.</param>
    /// <param name="newGateway">The new gateway.</param>
    /// <param name="newDns1">The new DNS1.</param>
    /// <param name="newDns2">The new DNS2.</param>
    /// <param name="enableDhcp">If true, enables DHCP.</param>
    /// <param name="hostName">Name of the host.</param>
    /// <param name="newPassword">The new password.</param>
    /// <param name="currentPassword">The current password.</param>
    /// <param name="pcMacAddressBytes">The mac address of the PC.</param>
    /// <param name="moduleMacAddress">The mac address of the module.</param>
    public ModuleConfiguration(
        byte[] challengeBytes,
        byte[] pcMacAddressBytes,
        byte[] moduleMacAddress,
        IPAddress newIp,
        IPAddress newSubnetMask,
        IPAddress newGateway,
        IPAddress newDns1,
        IPAddress newDns2,
        bool enableDhcp,
        string hostName,
        string newPassword,
        string currentPassword)
    {
        // The addresses and password are stored before CreatePayload and UpdateChallengeBytes run,
        // because UpdateChallengeBytes reads them to build the frame.
        _pcMacAddressBytes = pcMacAddressBytes;
        _moduleMacAddress = moduleMacAddress;
        _currentPassword = currentPassword;
        // The payload has to exist before the hash is computed, since the hash covers the payload
        // bytes.
        CreatePayload(
            newIp,
            newSubnetMask,
            newGateway,
            newDns1,
            newDns2,
            enableDhcp,
            hostName,
            newPassword);
        // Builds the first signed frame. A later challenge from the module can replace it by
        // calling UpdateChallengeBytes again.
        UpdateChallengeBytes(challengeBytes);
    }

    /// <summary>
    ///     Returns an array of bytes that represents an SHICP command.
    /// </summary>
    public byte[] GetBytes() => _configureBytes;

    /// <summary>
    ///     Returns the TORRELIO command code for this command object.
    /// </summary>
    /// <returns>An TorrelioCommandEnum value that identifies the TORRELIO command type for this message.</returns>
    public TorrelioCommandEnum GetCommandId()
    {
        return TorrelioCommandEnum.Configure;
    }

    /// <summary>
    ///     Updates the state of this message object.
    /// </summary>
    /// <param name="challengeBytes"></param>
    /// <remarks>In the SHICP configuration case, the hash bytes are updated.</remarks>
    public void UpdateChallengeBytes(byte[] challengeBytes)
    {
        // The hash is computed over the challenge, the current password and the encoded payload,
        // with 32 as the last argument. Changing any payload item after this point leaves the
        // signature stale until this method runs again.
        var hash = new TorrelioHash()
            .Encode(challengeBytes, _currentPassword, _payload.GetBytes(), 32);

        // MsgType 2 marks a configure command, and Flags stay zero on outgoing frames.
        var encapsulation = new ShicpEncapsulation
        {
            DestinationMacAddressBytes = _moduleMacAddress,
            SourceMacAddressBytes = _pcMacAddressBytes,
            Flags = 0,
            MsgType = 2
        };

        // Order matters: the hash bytes go first, then the payload items.
        encapsulation.PayloadBytes.AddRange(hash);
        encapsulation.PayloadBytes.AddRange(_payload.GetBytes());

        // GetBytes returns this cached array, so each call to this method replaces what will be
        // sent.
        _configureBytes = encapsulation.GetBytes();
    }


    /// <summary>
    ///     Creates a new SHICP payload object containing the proposed network settings and credentials.
    /// </summary>
    /// <param name="newIp"></param>
    /// <param name="newSubnetMask"></param>
    /// <param name="newGateway"></param>
    /// <param name="newDns1"></param>
    /// <param name="newDns2"></param>
    /// <param name="enableDhcp"></param>
    /// <param name="hostName"></param>
    /// <param name="newPassword"></param>
    private void CreatePayload(
        IPAddress newIp,
        IPAddress newSubnetMask,
        IPAddress newGateway,
        IPAddress newDns1,
        IPAddress newDns2,
        bool enableDhcp,
        string hostName,
        string newPassword)
    {
        byte[] ipAddressBytes = IpAddressToBytes(newIp);
        byte[] subnetMaskBytes = IpAddressToBytes(newSubnetMask);
        byte[] gatewayBytes = IpAddressToBytes(newGateway);
        byte[] dnsBytes = IpAddressToBytes(newDns1);
        byte[] dns2Bytes = IpAddressToBytes(newDns2);
        // A null or empty host name gives a zero-length item, so item 6 is still sent.
        byte[] hostNameBytes = string.IsNullOrEmpty(hostName)
            ? Encoding.ASCII.GetBytes("")
            : Encoding.ASCII.GetBytes(hostName);

        // Item ids 0 to 6 are always present in this order. Each Length is cast to a byte, so data
        // longer than 255 bytes does not fit that field.
        var items = new List<ShicpPayloadItem>
        {
            new()
            {
                Id = 0,
                Data = ipAddressBytes,
                Length = (byte)ipAddressBytes.Length
            },
            new()
            {
                Id = 1,
                Data = subnetMaskBytes,
                Length = (byte)subnetMaskBytes.Length
            },
            new()
            {
                Id = 2,
                Data = gatewayBytes,
                Length = (byte)gatewayBytes.Length
            },
            new()
            {
                Id = 3,
                Data = dnsBytes,
                Length = (byte)dnsBytes.Length
            },
            new()
            {
                Id = 4,
                Data = dns2Bytes,
                Length = (byte)dns2Bytes.Length
            },
            new()
            {
                Id = 5,
                Data = enableDhcp ? new[] { (byte)0x01 } : new[] { (byte)0x00 },
                Length = 0x01
            },
            new()
            {
                Id = 6,
                Data = hostNameBytes,
                Length = (byte)hostNameBytes.Length
            },
        };

        // Add the new password payload only if the new password is provided.
        if (newPassword != null)
        {
            // Only a null password leaves item 7 out. An empty string still sends item 7 with
            // length 0.
            byte[] newPasswordBytes = Encoding.ASCII.GetBytes(newPassword);
            items.Add(
                new ShicpPayloadItem
                {
                    Id = 7,
                    Data = newPasswordBytes,
                    Length = (byte)newPasswordBytes.Length
                });
        }

        _payload = new ShicpPayload
        {
            Items = items
        };
    }

    /// <summary>
    ///     Converts an IP address to a byte array.
    /// </summary>
    /// <param name="ip">The IP address to convert.</param>
    /// <returns>An array of bytes representing the IP address.</returns>
    private byte[] IpAddressToBytes(IPAddress ip)
    {
        // Get the IP address's octets.
        string[] octets = ip.ToString().Split('.');
        // Only a dotted four-part text form is converted. Any other form, such as an IPv6 address,
        // returns null.
        if (octets.Length == 4)
        {
            return
            [
                byte.Parse(octets[3]),
                byte.Parse(octets[2]),
                byte.Parse(octets[1]),
                byte.Parse(octets[0])
            ];
        }

        return null;
    }
}
