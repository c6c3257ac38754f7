/*
 * Builds a status request for a drive data session, where the payload after the base header is a
 * single zero byte.
 */
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal sealed class Cmd0103DriveDataSessionStatusSend : OptibusEthernetSend
{
    public Cmd0103DriveDataSessionStatusSend(uint sessionHandle) : base(sessionHandle, MessageType.Request, MessageIdentifiers.DriveDataSessionStatus)
    {
        Writer.WriteByte(0);
        PayLoad.AddRange(Writer.Serialise());
    }
}
