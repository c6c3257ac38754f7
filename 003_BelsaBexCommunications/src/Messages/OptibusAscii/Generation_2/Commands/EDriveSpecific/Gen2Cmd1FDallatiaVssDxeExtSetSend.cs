/*
 * Builds the DallatiaVssDxeExtSetcommand request from a mix of byte and 16-bit fields, in the
 * fixed order below.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd1FDallatiaVssDxeExtSetSend : OptibusMessageGen2Send
{
    /// <inheritdoc />
    public Gen2Cmd1FDallatiaVssDxeExtSetSend(int address, int subCommandStatusRegister, int currentLimit, int ff1SpeedReference, int functionCode, int rampValue, int unitValue)
        : base(address, (byte)Gen2CommandNumber.DallatiaVssDxeExtSetcommand)
    {
        Writer.WriteByte(subCommandStatusRegister);
        Writer.WriteUInt16(currentLimit);
        Writer.WriteUInt16(ff1SpeedReference);
        Writer.WriteByte(functionCode);
        Writer.WriteUInt16(rampValue);
        Writer.WriteByte(unitValue);
        // Three 16-bit zeros close the payload, making 15 data bytes: one, two, two, one, two,
        // one, then six.
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);
        Writer.WriteUInt16(0);

        Build();
    }
}
