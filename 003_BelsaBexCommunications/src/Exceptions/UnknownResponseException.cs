/*
 * Signals an unrecognized response. The parameterless constructor leaves Exception's default
 * message, and the others take a message and an optional inner exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class UnknownResponseException : BelsaBexCommunicationException
{
    public UnknownResponseException()
    {
    }

    public UnknownResponseException(string message) : base(message)
    {
    }

    public UnknownResponseException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
