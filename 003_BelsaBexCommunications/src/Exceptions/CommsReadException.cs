/*
 * Communication read failure. The parameterless constructor passes no message, so Exception's
 * default message applies.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class CommsReadException : BelsaBexCommunicationException
{
    public CommsReadException(string message) : base(message)
    {
    }

    public CommsReadException()
    {
    }

    public CommsReadException(string message, Exception e) : base(message, e)
    {
    }
}
