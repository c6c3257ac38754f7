/*
 * Origin error with three constructors: no message, a message, or a message with an inner
 * exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class OptibusOriginException : BelsaBexCommunicationException
{
    public OptibusOriginException()
    {
        
    }

    public OptibusOriginException(string message) : base(message)
    {
    }

    public OptibusOriginException(string message, Exception innerException) : base(message, innerException)
    {
        
    }
}
