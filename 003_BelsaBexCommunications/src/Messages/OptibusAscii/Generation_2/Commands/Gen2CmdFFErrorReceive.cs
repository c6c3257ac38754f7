/*
 * Decodes the 14-byte error reply, command number 255, by reading an error code byte and then a
 * 16-bit maximum speed, and exposes the code both raw and as OptibusGen2ErrorCode.
 */
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2CmdFFErrorReceive : OptibusMessageGen2Receive, IOptibusErrorMessage
    {
        private readonly int _errorCode;

        public Gen2CmdFFErrorReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(255);

            _errorCode = Reader.ReadByte();
            MaximumSpeed = Reader.ReadUInt16();
        }

        public override int MessageLength => 14;

        /// <summary>
        /// This is a plain enum cast, so a code with no matching member still gives that numeric
        /// value instead of failing.
        /// </summary>
        public OptibusGen2ErrorCode Error => (OptibusGen2ErrorCode)_errorCode;
        public int MaximumSpeed { get; }
        public int ErrorCode => _errorCode;
    }
}
