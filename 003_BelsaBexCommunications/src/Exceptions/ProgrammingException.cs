/*
 * Programming failure that always carries a ProgrammingStatus, since every constructor requires
 * one. The status-only constructor leaves Exception's default message, and the others add a
 * message and an optional inner exception.
 */
using System;
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Exceptions;

public class ProgrammingException : BelsaBexCommunicationException
{
    public ProgrammingStatus Status { get; }
    public ProgrammingException(ProgrammingStatus status)
    {
        Status = status;
    }

    public ProgrammingException(ProgrammingStatus status, string message, Exception innerException) : base(message, innerException)
    {
        Status = status;
    }

    public ProgrammingException(ProgrammingStatus status, string message) : base(message)
    {
        Status = status;
    }
}
