/*
 * Reads an SHICP wink reply. When the encapsulation's error flag is set, the first payload byte
 * becomes ErrorCode, mapped to Unknown if it is not a defined ShicpErrorCodes value. Otherwise
 * ErrorCode is NoError.
 */
namespace FieldBus.Torrelio.SHICP;


internal class ShicpWinkResponse : HicpMessageResponse
{
    public ShicpWinkResponse(byte[] messageBytes)
        : base(messageBytes)
    {
        var encapsulation = new ShicpEncapsulation(messageBytes);
        if (encapsulation.IsError)
        {
            // Validate the error code we got.
            var errorCode = encapsulation.PayloadBytes[0];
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
            ErrorCode = ShicpErrorCodes.NoError;
        }
    }

    public ShicpErrorCodes ErrorCode { get; }
}
