/*
 * Parses an error reply that holds a single error-code byte. The code is exposed as a raw integer
 * and also mapped to OptibusGen3ErrorCode, with values the enum does not define reported as
 * UnknownError.
 */
using System;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class CmdFeExceptionReceive : PayloadReceive, Messages.OptibusAscii.Interfaces.IOptibusErrorMessage
    {
        private int _errorCode;

        public CmdFeExceptionReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            _errorCode = Reader.ReadByte();
        }
        /// <summary>
        /// The raw code is checked as a ushort; for example, byte 5 maps to the enum member whose
        /// value is 5 if one exists.
        /// </summary>
        public OptibusGen3ErrorCode OptibusGen3Error => Enum.IsDefined(typeof(OptibusGen3ErrorCode), (ushort)ErrorCode) ? (OptibusGen3ErrorCode)(ushort)ErrorCode : OptibusGen3ErrorCode.UnknownError;

        public int ErrorCode => _errorCode;
    }
}
