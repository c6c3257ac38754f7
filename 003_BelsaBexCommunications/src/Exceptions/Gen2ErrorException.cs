/*
 * Device error exception that also carries the maximum speed reported with the error. The enum
 * constructor fills Error and ErrorCode from a single value.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Exceptions;

public class Gen2ErrorException : BelsaBexCommunicationException, IDeviceException
{
    public OptibusGen2ErrorCode Error { get; }
    public int ErrorCode { get; }
    public int MaximumSpeed { get; }

    /// <param name="errorCode"></param>
    /// <param name="maximumSpeed">Max traveling speed if the device was in motion. Sent from the device.</param>
    public Gen2ErrorException(int errorCode, int maximumSpeed)
    {
        // A code that OptibusGen2ErrorCode does not define leaves Error at its default, while
        // ErrorCode still keeps the raw number.
        if (System.Enum.IsDefined(typeof(OptibusGen2ErrorCode), errorCode))
        {
            Error = (OptibusGen2ErrorCode) errorCode;
        }

        ErrorCode = errorCode;
        MaximumSpeed = maximumSpeed;
    }

    public Gen2ErrorException(OptibusGen2ErrorCode errorCode, int maximumSpeed)
    {
        Error = errorCode;
        ErrorCode = (int) errorCode;
        MaximumSpeed = maximumSpeed;
    }

    public override string ToString()
    {
        // Code 7 with speed 120 prints the Error name, then " : 7", a tab, and "Max speed : 120".
        return $"{Error} : {ErrorCode} \t Max speed : {MaximumSpeed}";
    }
}
