/*
 * Wraps an Optibus binary message in a Modbus frame. After the base header it writes the bytes
 * returned by the inner message's Build(true). It also exposes the inner message and its TxId.
 */
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Proprietary wrapper for an Optibus command.
    /// </summary>
    internal class Fc51OptibusWrapperSend : ModbusMessageSend
    {
        public Fc51OptibusWrapperSend(byte slaveAddress, OptibusBinarySend oBusMessage) :
            base(slaveAddress, ModbusFunctionCode.Elrivia)
        {
            MessageSent = oBusMessage;
            // TxId is copied once here, so later changes to the inner message do not alter it.
            TxId = oBusMessage.TxId;
            Writer.Write(oBusMessage.Build(true));
        }

        public OptibusBinarySend MessageSent { get; }
        public byte TxId { get; }
    }
}
