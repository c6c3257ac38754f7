/*
 * File read failure that carries a FileStatus. Constructors that take no status set Status to
 * FileStatus.Timeout, so a caller must pass a status to report any other outcome. Status cannot
 * change after construction.
 */
using System;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

namespace BelsaBex.Communications.Exceptions;

public class FileReadException : BelsaBexCommunicationException
{
    public FileStatus Status { get; }

    public FileReadException()
    {
        Status = FileStatus.Timeout;
    }

    public FileReadException(string msg) : base(msg)
    {
        Status = FileStatus.Timeout;
    }

    public FileReadException(FileStatus status, string msg) : base(msg)
    {
        Status = status;
    }

    public FileReadException(string message, Exception e) : base(message, e)
    {
        Status = FileStatus.Timeout;
    }

    public FileReadException(FileStatus status, string message, Exception e) : base(message, e)
    {
        Status = status;
    }
}
