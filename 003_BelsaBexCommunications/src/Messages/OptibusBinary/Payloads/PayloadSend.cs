/*
 * Base for outgoing payloads. The constructor writes the command id first, derived constructors
 * append their fields after it, and Build serialises everything written so far.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads
{
    internal abstract class PayloadSend : IPayload
    {
        protected PayloadSend(CommandId cmdId)
        {
            CmdId = cmdId;
            Writer.WriteEnum(CmdId);
        }

        protected BigEndianBinaryWriter Writer { get; } = new BigEndianBinaryWriter();

        public byte[] Build()
        {
            return Writer.Serialise();
        }

        public CommandId CmdId { get; }
    }
}
