/*
 * Builds a command 40 request: an index byte followed by eight 16-bit parameter values, written in
 * array order.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd28ParameterSetWriteSend : OptibusMessageGen2Send
    {
        public int Index { get; }

        public Gen2Cmd28ParameterSetWriteSend(int address, int index, int[] parameterValues) : base(address, 40)
        {
            // Checked before anything is written, so a wrong count such as 7 or 9 throws
            // ArgumentException and no frame is built.
            if (parameterValues.Length != 8)
            {
                throw new ArgumentException("Must write 8 parameter values", nameof(parameterValues));
            }

            Index = index;

            Writer.WriteByte(index);
            foreach (var paramValue in parameterValues)
            {
                Writer.WriteUInt16(paramValue);
            }

            Build();
        }
    }
}
