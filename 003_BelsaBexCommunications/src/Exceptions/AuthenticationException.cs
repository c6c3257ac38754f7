/*
 * Signals credentials rejected for an operation. The parameterless constructor supplies a default
 * message, and the others take the caller's message and an optional inner exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class AuthenticationException : BelsaBexCommunicationException
{
    public AuthenticationException(string message) : base(message)
    {
    }

    public AuthenticationException() : base("Credentials were incorrect for this operation")
    {
    }

    public AuthenticationException(string message, Exception e) : base(message, e)
    {
    }
}
