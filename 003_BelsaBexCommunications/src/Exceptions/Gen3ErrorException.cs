/*
 * Device error exception built from either an OptibusGen3ErrorCode or a raw 16-bit code. A raw
 * code the enum does not define sets Error to OptibusGen3ErrorCode.UnknownError, while ErrorCode
 * still holds the raw number.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Exceptions;

public class Gen3ErrorException : BelsaBexCommunicationException, IDeviceException
{
    public OptibusGen3ErrorCode Error { get; }
    public int ErrorCode { get; }

    /// <summary>
    /// Error code from device
    /// </summary>
    /// <param name="code"></param>
    public Gen3ErrorException(OptibusGen3ErrorCode code)
    {
        Error = code;
        // The enum value goes through ushort before it is widened to the int property.
        ErrorCode = (ushort) code;
    }

    public Gen3ErrorException(ushort errorCode)
    {
        if (System.Enum.IsDefined(typeof(OptibusGen3ErrorCode), errorCode))
        {
            Error = (OptibusGen3ErrorCode) errorCode;
        }
        else
        {
            Error = OptibusGen3ErrorCode.UnknownError;
        }

        ErrorCode = errorCode;
    }

    public override string ToString()
    {
        return $"{Error} : {ErrorCode}";
    }
}
