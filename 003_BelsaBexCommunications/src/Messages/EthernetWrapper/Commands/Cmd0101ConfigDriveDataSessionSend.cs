/*
 * Builds the configure-drive-data-session request. The settings are first serialised into a
 * separate big-endian buffer, so that buffer's length can be written ahead of it in the base
 * writer, and the combined bytes become the payload.
 */
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal sealed class Cmd0101ConfigDriveDataSessionSend : OptibusEthernetSend
{
    public Cmd0101ConfigDriveDataSessionSend(uint sessionHandle, ushort optibusTimeOut, ushort ethernetLowWaterThreshold, ushort ethernetMaxDelay) : base(sessionHandle, MessageType.RequestRequiresAcknowledgement, MessageIdentifiers.ConfigureDriveDataSession)
    {
        using (var writer = new BigEndianBinaryWriter())
        {
            // The leading byte and the sync mode are fixed; only the three timing values change
            // from call to call.
            writer.Write((byte)2);
            writer.WriteEnum(EthernetSync.DetectSync);
            writer.Write(optibusTimeOut);
            writer.Write(ethernetLowWaterThreshold);
            writer.Write(ethernetMaxDelay);
            var tmp = writer.Serialise();
            Writer.WriteVariableLength(tmp.Length);
            Writer.Write(tmp);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}
