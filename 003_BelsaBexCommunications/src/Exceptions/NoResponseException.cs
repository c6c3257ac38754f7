/*
 * Signals that the device sent no reply. The parameterless form uses a fixed default message, and
 * the others take the caller's message.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class NoResponseException : BelsaBexCommunicationException
{
    public NoResponseException() : base("There was not response from the device")
    {
        
    }

    public NoResponseException(string message) : base(message)
    {
        
    }

    public NoResponseException(string message, Exception innerException) : base(message, innerException)
    {
        
    }
}
