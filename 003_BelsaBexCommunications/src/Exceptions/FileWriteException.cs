/*
 * File write failure that carries a FileStatus. Any constructor without a status argument sets
 * Status to FileStatus.Timeout, so other outcomes need the status passed explicitly. Status is
 * fixed once constructed.
 */
using System;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

namespace BelsaBex.Communications.Exceptions;

public class FileWriteException : BelsaBexCommunicationException
{
    public FileStatus Status { get; }

    public FileWriteException()
    {
        Status = FileStatus.Timeout;
    }

    public FileWriteException(string msg) : base(msg)
    {
        Status = FileStatus.Timeout;
    }

    public FileWriteException(FileStatus status, string msg) : base(msg)
    {
        Status = status;
    }

    public FileWriteException(string message, Exception e) : base(message, e)
    {
        Status = FileStatus.Timeout;
    }

    public FileWriteException(FileStatus status, string message, Exception e) : base(message, e)
    {
        Status = status;
    }
}
