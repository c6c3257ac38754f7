namespace FieldBus.Torrelio.HICP;

using System.Text;

/// <summary>
///     Contains data and methods available to a configuration response received from an TORRELIO device.
/// </summary>
internal class ModuleConfigurationResponse : HicpMessageResponse
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ModuleConfigurationResponse" /> class.
    /// </summary>
    /// <param name="messageBytes">The message bytes.</param>
    public ModuleConfigurationResponse(byte[] messageBytes)
        : base(messageBytes)
    {
        // NUL padding and surrounding whitespace are removed before parsing.
        var messageString = Encoding.ASCII.GetString(messageBytes).Replace("\0", string.Empty).Trim();
        var splitMessage = messageString.Split(':');
        // The reply must contain exactly one colon. Anything else counts as Invalid.
        if (splitMessage.Length != 2)
        {
            this.ConfigurationStatus = ConfigWriteStatus.Invalid;
        }
        else
        {
            var responseType = splitMessage[0].Trim();
            var responseData = splitMessage[1].Trim();

            if (responseType == HicpString.ReconfiguredString)
            {
                this.ConfigurationStatus = ConfigWriteStatus.Success;
            }
            else if (responseType == HicpString.InvalidConfigurationString)
            {
                this.ConfigurationStatus = ConfigWriteStatus.Invalid;
            }
            else
            {
                // Any response type other than the two known strings is treated as a password
                // error.
                this.ConfigurationStatus = ConfigWriteStatus.PasswordError;
            }
        }
    }

    /// <summary>
    ///     Gets the configuration write status.
    /// </summary>
    /// <value>The configuration status.</value>
    public ConfigWriteStatus ConfigurationStatus { get; }
}
