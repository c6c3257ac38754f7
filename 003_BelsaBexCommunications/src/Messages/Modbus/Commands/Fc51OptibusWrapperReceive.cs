/*
 * Unwraps a proprietary Modbus frame. After the base class checks the CRC and reads the header,
 * every remaining body byte (CRC excluded) is handed to OptibusBinaryReceive as the inner message.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Proprietary wrapper for an Optibus command.
    /// </summary>
    internal class Fc51OptibusWrapperReceive : ModbusMessageReceive
    {
        public Fc51OptibusWrapperReceive(in byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.Elrivia)
            {
                // 81 is the decimal form of 0x51, the function code expected here.
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 81);
            }

            // Extract the wrapped message
            MessageReceived = new OptibusBinaryReceive(Reader.ReadRemainingBytes());
        }

        public OptibusBinaryReceive MessageReceived { get; }
    }
}
