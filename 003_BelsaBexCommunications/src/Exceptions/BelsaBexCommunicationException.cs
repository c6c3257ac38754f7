/*
 * Abstract base for the communication exceptions, so callers can catch them all with one clause.
 * Its protected constructors forward to Exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public abstract class BelsaBexCommunicationException : Exception
{
    protected BelsaBexCommunicationException() { }
    protected BelsaBexCommunicationException(string message) : base(message) { }
    protected BelsaBexCommunicationException(string message, Exception e) : base(message, e) { }
}
