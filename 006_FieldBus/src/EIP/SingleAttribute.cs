namespace FieldBus.EIP
{
    using System;
    using System.Buffers.Binary;
    using FieldBus.EIP.Enums;

    /// <summary>
    /// Get_Attribute_Single for one attribute of one object instance.
    /// </summary>
    internal class GetSingleAttribute : EthernetMessage
    {
        public GetSingleAttribute(uint sessionHandle, ushort classId, ushort instance, ushort attribute) : base(sessionHandle)
        {
            MessageBytes = BuildCipRequest(sessionHandle, GetAttributeSingleService, classId, instance, attribute, null);
        }
    }

    /// <summary>
    /// Set_Attribute_Single: the attribute's new value follows the path as it is laid out on the
    /// module.
    /// </summary>
    internal class SetSingleAttribute : EthernetMessage
    {
        public SetSingleAttribute(uint sessionHandle, ushort classId, ushort instance, ushort attribute, byte[] data) : base(sessionHandle)
        {
            MessageBytes = BuildCipRequest(sessionHandle, SetAttributeSingleService, classId, instance, attribute, data);
        }
    }

    /// <summary>
    /// Reads the CIP reply out of a SendRRData answer: the general status and whatever data follows
    /// the additional status words. A reply without a data item (an encapsulation error) leaves
    /// ActionStatus Unknown and no data.
    /// </summary>
    internal class GetSingleAttributeResponse
    {
        private const ushort UnconnectedDataItem = 0xB2;

        public GetSingleAttributeResponse(byte[] responseBytes)
        {
            Header = new EncapsulationHeader(responseBytes);

            // Interface handle and timeout come before the common packet.
            var offset = EncapsulationHeader.Length + 6;
            if (responseBytes.Length < offset + 2)
            {
                return;
            }

            var span = responseBytes.AsSpan();
            int itemCount = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(offset));
            offset += 2;
            for (var i = 0; i < itemCount && offset + 4 <= responseBytes.Length; i++)
            {
                var itemType = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(offset));
                int itemLength = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(offset + 2));
                offset += 4;
                if (itemType == UnconnectedDataItem && itemLength >= 4)
                {
                    // Reply service, reserved byte, general status, additional status size in words.
                    var cip = span.Slice(offset, Math.Min(itemLength, responseBytes.Length - offset));
                    ActionStatus = (ActionStatusEnum)cip[2];
                    var dataStart = 4 + (cip[3] * 2);
                    AttributeData = cip.Slice(Math.Min(dataStart, cip.Length)).ToArray();
                    return;
                }

                offset += itemLength;
            }
        }

        public EncapsulationHeader Header { get; }

        public ActionStatusEnum ActionStatus { get; } = ActionStatusEnum.Unknown;

        public byte[] AttributeData { get; } = Array.Empty<byte>();
    }
}
