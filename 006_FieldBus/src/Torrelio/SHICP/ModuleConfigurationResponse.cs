namespace FieldBus.Torrelio.SHICP;

using System.Linq;

/// <summary>
///     Contains data and methods available to a configuration response received from an SHICP module.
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
        // The encapsulation decode keeps only as many payload bytes as the header's length field
        // declares.
        var encapsulation = new ShicpEncapsulation(messageBytes);
        // Make sure we did not get an error.
        if (encapsulation.IsError)
        {
            // On an error flag, the first payload byte carries the error code, so an error reply
            // with an empty payload throws here.
            ConfigurationStatus = ConfigWriteStatus.ErrorMsgReceived;
            // Validate the error code we got.
            var errorCode = encapsulation.PayloadBytes[0];
            // Codes not defined in ShicpErrorCodes are mapped to Unknown rather than cast
            // directly.
            if (System.Enum.IsDefined(typeof(ShicpErrorCodes), errorCode))
            {
                ErrorCode = (ShicpErrorCodes)errorCode;
            }
            else
            {
                ErrorCode = ShicpErrorCodes.Unknown;
            }
        }
        else
        {
            // Any reply without the error flag counts as success. The payload is not inspected.
            ConfigurationStatus = ConfigWriteStatus.Success;
            ErrorCode = ShicpErrorCodes.NoError;
        }
    }

    public ConfigWriteStatus ConfigurationStatus { get; }

    /// <summary>
    ///     If an error was returned, this property contains the error code, otherwise the value will be
    ///     ShicpErrorCodes.NoError.
    /// </summary>
    public ShicpErrorCodes ErrorCode { get; }
}
