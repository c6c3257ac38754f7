/*
 * Builds a write-single-coil request: the output address, then a 16-bit word encoding the
 * requested coil state.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 5
    /// </summary>
    internal class Fc05WriteSingleCoilSend : ModbusMessageSend
    {
        /// <summary>
        /// These are the two coil words Modbus defines. Fc05WriteSingleCoilReceive treats only
        /// 0xFF00 as true when it reads the reply back.
        /// </summary>
        private const ushort CoilOn = 0xFF00;
        private const ushort CoilOff = 0x0000;

        public Fc05WriteSingleCoilSend(byte slaveAddress, ushort outputAddress, bool coilOn) :
            base(slaveAddress, ModbusFunctionCode.WriteSingleCoil)
        {
            Writer.Write(outputAddress);
            Writer.Write(coilOn ? CoilOn : CoilOff);
        }
    }
}
