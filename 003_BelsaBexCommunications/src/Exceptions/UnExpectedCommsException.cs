/*
 * Signals unexpected communication on the link. The parameterless form has a fixed default
 * message, and the others take the caller's message.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class UnExpectedCommsException : BelsaBexCommunicationException
{
    public UnExpectedCommsException() : base("Found unexpected communications.")
    {
    }

    public UnExpectedCommsException(string message) : base(message)
    {
    }

    public UnExpectedCommsException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
