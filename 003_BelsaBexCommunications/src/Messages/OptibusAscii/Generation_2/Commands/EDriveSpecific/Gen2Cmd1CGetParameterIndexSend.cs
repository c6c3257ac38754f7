/*
 * Builds the GetParameterIndex request from four single-byte fields, operation then index1 to
 * index3, the same order the reply class reads them back.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd1CGetParameterIndexSend : OptibusMessageGen2Send
{
    /// <inheritdoc />
    public Gen2Cmd1CGetParameterIndexSend(int address, int operation, int index1, int index2, int index3) : base(address, (byte)Gen2CommandNumber.GetParameterIndex)
    {
        Writer.WriteByte(operation);
        Writer.WriteByte(index1);
        Writer.WriteByte(index2);
        Writer.WriteByte(index3);
        Build();
    }
}
