/*
 * Turns raw frames into typed receive messages and creates typed request messages.
 * BuildModbusMessage reads byte 1 as the function code and returns null for null, short or
 * unrecognised input. Error-flagged codes go to ModbusMessageExceptionResponse. Every other known
 * code is handed to its receive class, whose base constructor checks the CRC. The other methods
 * only forward their arguments to the matching send constructor.
 */
using BelsaBex.Communications.Helpers;
using BelsaBex.Communications.Messages.Modbus.Commands;
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.Modbus
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of frames.
    /// </summary>
    internal class ModbusFactory
    {
        public ModbusMessageReceive? BuildModbusMessage(in byte[] msgBytes)
        {
            if (msgBytes == null)
            {
                return null;
            }

            // Four bytes is the smallest frame: address, function code and two CRC bytes. Shorter
            // input returns null here instead of reaching the base constructor, which would throw.
            if (msgBytes.Length < 4)
            {
                return null;
            }

            // This refers to msgBytes[1], the byte the base class reads as the function code after
            // the slave address at index 0.
            ref var deviceAddress = ref msgBytes[1];

            // Error replies are diverted before the switch, so the typed classes below only
            // receive normal function codes.
            if (ModbusProtocol.IsFunctionCodeError(deviceAddress))
            {
                return new ModbusMessageExceptionResponse(msgBytes);
            }

            ModbusMessageReceive? msg;
            // Each case matches the function code its constructor checks. A failing CRC still
            // throws ChecksumException from the base constructor instead of returning null.
            switch ((ModbusFunctionCode) deviceAddress)
            {
                case ModbusFunctionCode.Elrivia:
                    msg = new Fc51OptibusWrapperReceive(msgBytes);
                    break;
                case ModbusFunctionCode.ReadCoils:
                    msg = new Fc01ReadCoilsMessageReceive(msgBytes);
                    break;
                case ModbusFunctionCode.ReadDiscreteInputs:
                    msg = new Fc02ReadDiscreteInputsMessageReceive(msgBytes);
                    break;
                case ModbusFunctionCode.ReadHoldingRegisters:
                    msg = new Fc03ReadHoldingRegistersResponse(msgBytes);
                    break;
                case ModbusFunctionCode.ReadInputRegister:
                    msg = new Fc04ReadInputRegisterMessageReceive(msgBytes);
                    break;
                case ModbusFunctionCode.WriteSingleCoil:
                    msg = new Fc05WriteSingleCoilReceive(msgBytes);
                    break;
                case ModbusFunctionCode.WriteSingleRegister:
                    msg = new Fc06WriteSingleRegisterReceive(msgBytes);
                    break;
                case ModbusFunctionCode.WriteMultipleCoils:
                    msg = new Fc0FWriteMultipleCoilsReceive(msgBytes);
                    break;
                case ModbusFunctionCode.WriteMultipleRegisters:
                    msg = new Fc10WriteMultipleRegistersReceive(msgBytes);
                    break;
                case ModbusFunctionCode.ReadDeviceIdentification:
                    msg = new Fc2BReadDeviceIdentificationReceive(msgBytes);
                    break;
                default:
                    // An unknown code gives null, the same result as null or too-short input, so
                    // callers cannot tell these cases apart from the return value.
                    msg = null;
                    break;
            }

            return msg;
        }


        public Fc01ReadCoilsSend Fc01ReadCoils(byte slaveAddress, ushort startingAddress, ushort numberOfCoils)
        {
            return new Fc01ReadCoilsSend(slaveAddress, startingAddress, numberOfCoils);
        }

        public Fc02ReadDiscreteInputsSend Fc02ReadDiscreteInputs(byte slaveAddress, ushort startingAddress,
            ushort numberOfInputs)
        {
            return new Fc02ReadDiscreteInputsSend(slaveAddress, startingAddress, numberOfInputs);
        }

        public Fc03ReadHoldingRegistersSend Fc03ReadHoldingRegisters(byte slaveAddress, ushort startingAddress,
            ushort numberOfPoints)
        {
            return new Fc03ReadHoldingRegistersSend(slaveAddress, startingAddress, numberOfPoints);
        }

        public Fc04ReadInputRegisterSend Fc04ReadInputRegister(byte slaveAddress, ushort startingAddress,
            ushort numberOfRegisters)
        {
            return new Fc04ReadInputRegisterSend(slaveAddress, startingAddress, numberOfRegisters);
        }

        public Fc05WriteSingleCoilSend Fc05WriteSingleCoil(byte slaveAddress, ushort outputAddress, bool coilOn)
        {
            return new Fc05WriteSingleCoilSend(slaveAddress, outputAddress, coilOn);
        }

        public Fc06WriteSingleRegisterSend Fc06WriteSingleRegister(byte slaveAddress, ushort registerAddress,
            ushort registerValue)
        {
            return new Fc06WriteSingleRegisterSend(slaveAddress, registerAddress, registerValue);
        }

        public Fc10WriteMultipleRegistersSend Fc10WriteMultipleRegisters(byte slaveAddress, ushort startingAddress,
            ushort[] values)
        {
            return new Fc10WriteMultipleRegistersSend(slaveAddress, startingAddress, values);
        }

        /// <summary>
        /// Sends read code 0x01, basic identification, starting at object 0x00, the first object
        /// that Fc2BReadDeviceIdentificationReceive maps.
        /// </summary>
        public Fc2BReadDeviceIdentificationSend Fc2B0EReadDeviceIdentification(byte slaveAddress)
        {
            return new Fc2BReadDeviceIdentificationSend(slaveAddress, 0x01, 0x00);
        }

        public Fc51OptibusWrapperSend Fc51OptibusWrapper(byte slaveAddress,
            OptibusBinarySend optibusMessage)
        {
            return new Fc51OptibusWrapperSend(slaveAddress, optibusMessage);
        }
    }
}
