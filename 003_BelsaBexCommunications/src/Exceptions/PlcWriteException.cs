/*
 * PLC write failure with a reason code. No constructor sets ExceptionReason, so it stays Unknown,
 * the first enum member, until the thrower assigns it.
 */
using System;
namespace BelsaBex.Communications.Exceptions;

public class PlcWriteException : BelsaBexCommunicationException
{
    public enum Reason
    {
        Unknown,
        ExpiredLicense,
        SerialNumberMisMatch
    }

    public Reason ExceptionReason { get; set; }

    public PlcWriteException()
    {
        
    }

    public PlcWriteException(string message) : base(message)
    {
    }

    public PlcWriteException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
