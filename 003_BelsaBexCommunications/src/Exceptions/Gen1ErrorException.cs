/*
 * Wraps a raw device error number. ErrorCode always keeps that number, while Error gets the
 * matching OptibusGen1ErrorCode only when the enum defines it and is otherwise left at its
 * default. ToString prints both as name : number.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Exceptions;

public class Gen1ErrorException : BelsaBexCommunicationException, IDeviceException
{
    public OptibusGen1ErrorCode Error { get; }
    public int ErrorCode { get; }

    /// <summary>
    /// Internal, so only code in this assembly can raise it.
    /// </summary>
    internal Gen1ErrorException(int errorCode)
    {
        if (System.Enum.IsDefined(typeof(OptibusGen1ErrorCode), errorCode))
        {
            Error = (OptibusGen1ErrorCode) errorCode;
        }

        ErrorCode = errorCode;
    }
    
    public override string ToString()
    {
        return $"{Error} : {ErrorCode}";
    }
}
