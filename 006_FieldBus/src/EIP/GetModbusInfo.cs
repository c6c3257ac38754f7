namespace FieldBus.EIP
{
    using System.Text;
    using FieldBus.EIP.Enums;

    /// <summary>
    /// Asks the Modbus object (class 0x44, instance 1) to pass a Modbus Read Device Identification
    /// request (function 0x2B, MEI type 0x0E) for the regular identification objects 0 to 6.
    /// </summary>
    internal class GetModbusInfo : EthernetMessage
    {
        private const byte ModbusPassThroughService = 0x51;

        public GetModbusInfo(uint sessionHandle) : base(sessionHandle)
        {
            MessageBytes = BuildCipRequest(sessionHandle, ModbusPassThroughService, 0x44, 1, null, new byte[] { 0x2B, 0x0E, 0x02, 0x00 });
        }
    }

    /// <summary>
    /// The Modbus reply: function, MEI type, read code, conformity level, more-follows, next object
    /// id and object count, then each object as id, length and text. A module that refuses the
    /// request leaves every field null.
    /// </summary>
    internal class GetModbusInfoResponse : GetSingleAttributeResponse
    {
        public GetModbusInfoResponse(byte[] responseBytes) : base(responseBytes)
        {
            if (ActionStatus != ActionStatusEnum.Success || AttributeData.Length < 7)
            {
                return;
            }

            var offset = 7;
            for (var i = 0; i < AttributeData[6] && offset + 2 <= AttributeData.Length; i++)
            {
                var id = AttributeData[offset];
                var length = AttributeData[offset + 1];
                var text = Encoding.ASCII.GetString(AttributeData, offset + 2, length);
                offset += 2 + length;
                switch (id)
                {
                    case 0: VendorName = text; break;
                    case 1: ProductCode = text; break;
                    case 2: Version = text; break;
                    case 3: VendorUrl = text; break;
                    case 4: ProductName = text; break;
                    case 5: ModelName = text; break;
                    case 6: UserAppName = text; break;
                }
            }
        }

        public string VendorName { get; }

        public string ProductCode { get; }

        public string Version { get; }

        public string VendorUrl { get; }

        public string ProductName { get; }

        public string ModelName { get; }

        public string UserAppName { get; }
    }
}
