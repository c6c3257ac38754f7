/*
 * Device not supported on the current link. The parameterless constructor leaves Exception's
 * default message, and the others take a message and an optional inner exception.
 */
using System;

namespace BelsaBex.Communications.Exceptions;

public class DeviceNotSupportedOnCommsLinkException : BelsaBexCommunicationException
{
    public DeviceNotSupportedOnCommsLinkException(string message) : base(message)
    {
    }

    public DeviceNotSupportedOnCommsLinkException()
    {
    }

    public DeviceNotSupportedOnCommsLinkException(string message, Exception e) : base(message, e)
    {
    }
}
