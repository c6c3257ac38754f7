/*
 * Builds the identity request and parses the device's reply into a DeviceInformation. The send
 * side writes a count byte followed by one byte per requested attribute; the parameterless
 * constructor sends a count of zero. The receive side reads a 16-bit product family, a member
 * field, an attribute count, and then one value per attribute through GetValue. Every read must
 * follow the reply layout in order, because each read advances the shared Reader.
 */
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd01IdentitySend : PayloadSend
    {
        public Cmd01IdentitySend() : base(CommandId.Identity)
        {
            CreatePayload([]);
        }

        public Cmd01IdentitySend(IdentityAttributes attribute) : base(CommandId.Identity)
        {
            CreatePayload([attribute]);
        }

        private void CreatePayload(IEnumerable<IdentityAttributes> identityAttributesArray )
        {
            var arr = identityAttributesArray as IdentityAttributes[] ?? identityAttributesArray.ToArray();
            // The count is written as a single byte, so only the low 8 bits of the array length
            // are sent.
            Writer.Write((byte)arr.Length);

            foreach (var att in arr)
            {
                Writer.Write((byte)att);
            }
        }
    }

    internal class Cmd01IdentityReceive : PayloadReceive
    {
        public DeviceInformation Info { get; }

        public Cmd01IdentityReceive(byte[] payloadBytes) : base(payloadBytes)
        {
            // Five bytes are the minimum: 2 for the family, 2 for the member field (or 1 filler
            // byte in the older layout) and 1 for the attribute count.
            if (payloadBytes.Length < (2 + 2 + 1))
            {
                throw new OptibusLengthException((2 + 2 + 1), payloadBytes.Length,1);
            }
            var productFamily = Reader.ReadUInt16();
            int productFamilyMember;

            // An upper nibble of 3 or more marks the newer layout. For example, 0x3102 masks to
            // 0x3000 and reads a 16-bit member, while 0x0012 masks to 0x0000 and takes the branch
            // below.
            if ((productFamily & 0xF000) >= 0x3000)
            {
                // Product family member is 16bit
                productFamilyMember = Reader.ReadUInt16();
            }
            else
            {
                // Product family member is only 8bit, so convert to 16bit and add offset
                productFamily = (ushort)((productFamily & 0xFF00) == 0 ? 0x3003 : 0x3100);
                // In the older layout the family is rewritten from its high byte: 0x0012 has high
                // byte 0 and becomes 0x3003, while 0x0105 becomes 0x3100. The member is always 0,
                // whatever the following byte holds.
                productFamilyMember = 0;
                Reader.ReadByte(); // Read out 0xFF byte
            }


            // The attribute list that follows is a sequence of attribute id bytes, each followed
            // by that attribute's value.
            var numberAttributes =  Reader.ReadByte();
            var identityDictionary = new Dictionary<IdentityAttributes, ValueWithStatus>();
            for (byte attrCounter = 0; attrCounter < numberAttributes; attrCounter++)
            {
                var attr = Reader.ReadEnumByte<IdentityAttributes>();
                // The indexer assignment means a repeated attribute id overwrites the earlier
                // value rather than throwing.
                identityDictionary[attr] = GetValue(attr);
            }

            Info = new DeviceInformation(productFamily,productFamilyMember,identityDictionary);
        }

        /// <summary>
        /// Every listed attribute is read as a string with a 16-bit length prefix. Unknown and
        /// unlisted attributes return ValueWithStatus.Unknown without consuming any bytes, so the
        /// next attribute id is read from the current position.
        /// </summary>
        private ValueWithStatus GetValue(IdentityAttributes attribute)
        {
            switch (attribute)
            {
                case IdentityAttributes.SoftwareVersion:
                case IdentityAttributes.PowerstageSerialNumber:
                case IdentityAttributes.ControlboardSerialNumber:
                case IdentityAttributes.ProductDescriptor:
                case IdentityAttributes.ModelName:
                case IdentityAttributes.PowerstageModelName:
                case IdentityAttributes.ConrolboardModelName:
                case IdentityAttributes.OptibusVar:
                case IdentityAttributes.OptibusPmVar:
                case IdentityAttributes.BootloaderVersion:
                case IdentityAttributes.BootloaderVar:
                case IdentityAttributes.PowerstageSoftwareVersion:
                    return Reader.ReadStringWithLength16();
                case IdentityAttributes.Unknown:
                default:
                    return ValueWithStatus.Unknown;
            }
        }
    }
}
