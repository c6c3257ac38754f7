/*
 * Parses a Read Device Identification reply. Six header bytes come first: the MEI type, the read
 * code, the conformity level, the more-follows flag, the next object id and the object count.
 * Objects then follow until the body ends. Ids 0x00 to 0x06 fill the matching ModbusIdentity
 * property, and any other id is skipped by its length byte. The base class has already checked the
 * CRC and read the slave address and function code.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus 43/14 Read Device Identification.
    /// </summary>
    internal class Fc2BReadDeviceIdentificationReceive : ModbusMessageReceive
    {
        public Fc2BReadDeviceIdentificationReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.ReadDeviceIdentification)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 43);
            }

            MeiType = Reader.ReadByte();
            ReadDeviceIdCode = Reader.ReadByte();
            ConformityLevel = Reader.ReadByte();
            // Only 0xFF sets the flag; 0x00 and any other byte give false.
            MoreFollows = Reader.ReadByte() == 0xFF;
            NextObjectId = Reader.ReadByte();
            // The object count is stored but not used; the loop below runs until the body ends
            // instead.
            NumberOfObjects = Reader.ReadByte();

            // Objects that are absent from the reply leave their property at the ModbusIdentity
            // default.
            Identity = new ModbusIdentity();

            // Loops to the end of the data rather than NumberOfObjects; a truncated object will
            // throw from the read inside the loop.
            while (Reader.Position < Reader.BaseStream.Length)
            {
                var objectId = Reader.ReadByte();
                // If an id appears twice, the later value overwrites the earlier one.
                switch (objectId)
                {
                    case 0x00: // VendorName
                        Identity.VendorName = Reader.ReadStringWithLength8();
                        break;
                    case 0x01: // ProductCode
                        Identity.ProductCode = Reader.ReadStringWithLength8();
                        break;
                    case 0x02: // MajorMinorRevision
                        Identity.MajorMinorRevision = Reader.ReadStringWithLength8();
                        break;
                    case 0x03: // VendorUrl
                        Identity.VendorUrl = Reader.ReadStringWithLength8();
                        break;
                    case 0x04: // ProductName
                        Identity.ProductName = Reader.ReadStringWithLength8();
                        break;
                    case 0x05: // ModelName
                        Identity.ModelName = Reader.ReadStringWithLength8();
                        break;
                    case 0x06: // UserApplicationName
                        Identity.UserApplicationName = Reader.ReadStringWithLength8();
                        break;
                    default:
                        // extended object - ignore it
                        var objectBytes = Reader.ReadByte();
                        for (var i = 0; i < objectBytes; i++)
                        {
                            _ = Reader.ReadByte();
                        }

                        break;
                }
            }
        }

        public byte NumberOfObjects { get; }
        public byte NextObjectId { get; }
        public bool MoreFollows { get; }
        public byte ConformityLevel { get; }
        public byte ReadDeviceIdCode { get; }
        public byte MeiType { get; }
        public ModbusIdentity Identity { get; }
    }
}
