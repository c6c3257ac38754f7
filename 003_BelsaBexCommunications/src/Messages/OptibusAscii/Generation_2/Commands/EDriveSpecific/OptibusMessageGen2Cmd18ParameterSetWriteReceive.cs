using System.Collections.Generic;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class OptibusMessageGen2Cmd18ParameterSetWriteReceive : OptibusMessageGen2ParametersetWriteReceive
{
    /// <inheritdoc />
    public OptibusMessageGen2Cmd18ParameterSetWriteReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, (byte)Gen2CommandNumber.ParameterSetWrite)
    { }
}
