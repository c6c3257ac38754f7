/*
 * Signals a checksum mismatch. Without arguments it uses a fixed default message; otherwise it
 * takes the caller's message and an optional inner exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class ChecksumException : BelsaBexCommunicationException
{
    public ChecksumException(string message) : base(message)
    {
    }

    public ChecksumException() : base("Checksum was incorrect")
    {
    }

    public ChecksumException(string message, Exception e) : base(message, e)
    {
    }
}
