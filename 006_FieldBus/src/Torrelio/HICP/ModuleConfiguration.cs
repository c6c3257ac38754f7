namespace FieldBus.Torrelio.HICP;

using System.Net;
using System.Text;

/// <summary>
///     Contains the data and functionality needed to configure a module's network settings.
/// </summary>
internal class ModuleConfiguration : IHicpMessage
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ModuleConfiguration" /> class.
    /// </summary>
    /// <param name="moduleMacAddress">Unique MAC Address of the module.</param>
    /// <param name="newIp">New IP Address.</param>
    /// <param name="newSubnetMask">New Subnet Mask.</param>
    /// <param name="newGateway">New Gateway Address.</param>
    /// <param name="newDns1">New DNS Server Address.</param>
    /// <param name="newDns2">New DNS2 Address.</param>
    /// <param name="enableDHCP">If true, enable module DHCP.</param>
    /// <param name="hostName">New Host Name.</param>
    /// <param name="password">Module Password (only needed if passwords are enabled).</param>
    /// <param name="newPassword">The new password (optional).</param>
    /// <param name="SetNewPassword">If true, the new password is included in the command.</param>
    public ModuleConfiguration(
        string moduleMacAddress,
        IPAddress newIp,
        IPAddress newSubnetMask,
        IPAddress newGateway,
        IPAddress newDns1,
        IPAddress newDns2,
        bool enableDHCP,
        string hostName,
        string password,
        string newPassword,
        bool SetNewPassword)
    {
        // DHCP is sent as the resource text for on or off, not as a boolean.
        var useDhcp = enableDHCP ? HicpString.OnString : HicpString.OffString;

        // The text command starts with the target MAC, so only that module applies it. Each field
        // ends with a semicolon.
        this.configurationString = HicpString.ConfigureString + ": " + moduleMacAddress + ";";
        // The current password is added only when it is non-empty. Its separator is a colon, not
        // the equals sign the settings use.
        if (!string.IsNullOrEmpty(password))
        {
            this.configurationString = this.configurationString +
                                       HicpString.PasswordString + ": " + password + ";";
        }

        // The new password is sent only when SetNewPassword is set, even if newPassword itself is
        // null or empty.
        if (SetNewPassword)
        {
            this.configurationString = this.configurationString +
                                       HicpString.NewPasswordString + " = " + newPassword + ";";
        }

        // The settings are appended using each value's default text form. A null address or host
        // name leaves an empty value after the equals sign.
        this.configurationString = this.configurationString +
                                   $"{HicpString.IpString} = {newIp};" +
                                   $"{HicpString.SubnetMaskString} = {newSubnetMask};" +
                                   $"{HicpString.GatewayString} = {newGateway};" +
                                   $"{HicpString.IsDHCPEnabledString} = {useDhcp};" +
                                   $"{HicpString.HostNameString} = {hostName};" +
                                   $"{HicpString.Dns1String} = {newDns1};" +
                                   $"{HicpString.Dns2String} = {newDns2};";
    }

    /// <summary>
    ///     Module configuration
    /// </summary>
    private string configurationString { get; }

    /// <summary>
    ///     Returns an array of bytes that represents an HICP command.
    /// </summary>
    public byte[] GetBytes() => Encoding.ASCII.GetBytes(this.configurationString);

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
    /// <param name="challengeBytes">The challenge bytes.</param>
    /// <remarks>This is intentionally empty as this instance of IHicpMessage does not need to be updated.</remarks>
    public void UpdateChallengeBytes(byte[] challengeBytes)
    {
    }
}
