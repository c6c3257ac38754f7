namespace FieldBus.EIP
{
    using System.Collections.Generic;
    using FieldBus.EIP.Enums;

    /// <summary>
    /// Opens a session: protocol version 1 and no options. The module answers with the handle to
    /// use for every later request.
    /// </summary>
    internal class RegisterSession : EthernetMessage
    {
        public RegisterSession() : base(0)
        {
            var bytes = new List<byte>(new EncapsulationHeader
            {
                Command = CommandsEnum.RegisterSession,
                PayloadLength = 4,
            }.GetBytes());
            bytes.AddRange(new byte[] { 1, 0, 0, 0 });
            MessageBytes = bytes.ToArray();
        }
    }

    /// <summary>
    /// The module's answer to RegisterSession; the handle is in the header.
    /// </summary>
    internal class RegisterSessionResponse
    {
        public RegisterSessionResponse(byte[] responseBytes)
        {
            Header = new EncapsulationHeader(responseBytes);
        }

        public EncapsulationHeader Header { get; }
    }
}
