/*
 * Signals a wrong BLE pairing key. Its constructors take no message, a message, or a message with
 * an inner exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class IncorrectBlePairingKeyException : BelsaBexCommunicationException
{
    public IncorrectBlePairingKeyException()
    {
        
    }

    public IncorrectBlePairingKeyException(string message) : base(message)
    {
    }

    public IncorrectBlePairingKeyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
