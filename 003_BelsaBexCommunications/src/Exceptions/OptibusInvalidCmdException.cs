/*
 * Invalid command error. Its constructors mirror the base ones, taking no message, a message, or a
 * message and an inner exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class OptibusInvalidCmdException : BelsaBexCommunicationException
{
    public OptibusInvalidCmdException()
    {
    }

    public OptibusInvalidCmdException(string msg, Exception innerException) : base(msg, innerException)
    {
    }

    public OptibusInvalidCmdException(string msg) : base(msg)
    {
    }
}
