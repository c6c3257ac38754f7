/*
 * Builds the message that ends a session: only an encapsulation header carrying the handle, with
 * zero payload, so the header bytes are the whole message.
 */
using FieldBus.EIP.Enums;

namespace FieldBus.EIP
{
    internal class UnRegisterSession : EthernetMessage
    {
        public UnRegisterSession(uint sessionHandle) : base(sessionHandle)
        {
            var encapsulationHeader = new EncapsulationHeader
            {
                Command = CommandsEnum.UnRegisterSession,
                PayloadLength = 0,
                SessionHandle = sessionHandle
            };

            MessageBytes = encapsulationHeader.GetBytes();

        }
    }
}
