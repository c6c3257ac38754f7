using System;

namespace BelsaBex.Communications.Exceptions;

/// <summary>
/// Lost connection to the device. ie the physical medium is removed for one-time, non-repeating connections for action only
/// </summary>
public class LostConnectionException : BelsaBexCommunicationException
{
    public LostConnectionException() : base("Lost connection to the device. The physical medium is not available.")
    {
        
    }

    public LostConnectionException(string message) : base(message)
    {
        
    }

    public LostConnectionException(string message, Exception innerException) : base(message, innerException)
    {
        
    }
}
