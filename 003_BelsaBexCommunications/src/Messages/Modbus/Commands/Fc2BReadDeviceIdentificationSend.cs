namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus function code 43/14 - Read Device Identification
    /// </summary>
    internal class Fc2BReadDeviceIdentificationSend : ModbusMessageSend
    {
        /// <summary>
        /// Sub-code 14 follows function code 43 and is written before the read-device-id code and
        /// the object id.
        /// </summary>
        public Fc2BReadDeviceIdentificationSend(byte slaveAddress, byte readDeviceIdCode, byte objectId) :
            base(slaveAddress, ModbusFunctionCode.ReadDeviceIdentification)
        {
            Writer.WriteByte(14); // MEI type code - read device identification
            Writer.WriteByte(readDeviceIdCode);
            Writer.WriteByte(objectId);
        }
    }
}
