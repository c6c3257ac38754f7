/*
 * Failure to open the communication link. The parameterless constructor leaves Exception's default
 * message.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class OpenCommsException : BelsaBexCommunicationException
{
    public OpenCommsException()
    {
    }

    public OpenCommsException(string msg) : base(msg)
    {
    }

    public OpenCommsException(string msg, Exception e) : base(msg, e)
    {
    }
}
