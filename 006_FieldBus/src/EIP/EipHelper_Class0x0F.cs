/*
 * Reads and writes attributes of the parameter class over the inherited TCP exchange. Class
 * attribute 2 gives the highest instance. For one instance, thirteen attribute reads run in a
 * single session and the replies are decoded by position. The data type attribute decides how the
 * value, minimum, maximum and default are decoded, and strings come back wrapped in double quotes.
 * Writing encodes only string data before sending. Results come out boxed in an object, and true
 * means every request got a reply, not that the device accepted it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using FieldBus.Modules;

namespace FieldBus.EIP
{
    public class EipHelper_Class0x0F : EipHelper
    {
        /// <summary>
        /// Holds the decoded class attributes; only attribute 2 is filled.
        /// </summary>
        public class CIP_ClassAttributes
        {
            public ushort Attr02_MaxInstance = 0;
        }

        /// <summary>
        /// Holds the decoded instance attributes. Value, minimum, maximum and default are typed as
        /// object so they can hold whichever numeric or string type the data type selects, and they
        /// stay null for data types the decoder does not handle.
        /// </summary>
        public class CIP_InstanceAttributes
        {
            public Object Attr01_ParameterValue = null;      //(Got from Attr09 self)
            public byte Attr02_LinkPathSize = 0;
            public byte[] Attr03_LinkPath = null;
            public ushort Attr04_Descriptor = 0;
            public byte Attr05_DataType = 0;
            public byte Attr06_DataSize = 0;
            public string Attr07_ParameterNameString = null;
            public string Attr08_UnitsString = null;
            public string Attr09_HelpString = null;
            public Object Attr10_MinValue = null;
            public Object Attr11_MaxValue = null;
            public Object Attr12_DefaultValue = null;
            public byte Attr21_DecimalPrecision = 0;
        }

        /// <summary>
        /// Requests attribute 2 with instance 0 and reads the first two reply bytes as a 16-bit
        /// value in host byte order. On false, ParamOut stays null.
        /// </summary>
        public bool GetClassAttributes(EthernetIPModule eipModule,
          out object ParamOut)
        {
            ParamOut = null;

            // Attr #1 Revision - Not implemented
            //         #2  Max instance - get this to determine how many instances
            //         #3  Number of instances currently created - Not implemented
            //         #4  Optional attribute list - Not implemented
            //         #5  Optional service list - Not implemented
            //         #6  Maximum ID number of class attributes - Not implemented
            //         #7  Maximum ID number of instance attributes - Not implemented
            CIP_ClassAttributes CA = new CIP_ClassAttributes();

            List<EthernetMessage> messages = new List<EthernetMessage>();
            messages.Add(new GetParamAttribute(0, 0, 2));

            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), messages.ToArray());
            if (responsesData.Length == messages.Count)
            {
                CA.Attr02_MaxInstance = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);

                ParamOut = CA;
                return true;
            }
            return false;
        }
        public bool GetInstanceAttributes(EthernetIPModule eipModule,
          ushort param, out object ParamOut)
        {
            ParamOut = null;

            CIP_InstanceAttributes IA = new CIP_InstanceAttributes();

            // Reply order follows this list: responsesData[k] holds attribute k+1 for k from 0 to
            // 11, and responsesData[12] holds attribute 21. Reordering or inserting a request
            // shifts every index used below.
            List<EthernetMessage> messages = new List<EthernetMessage>();
            messages.Add(new GetParamAttribute(0, param, 1));
            messages.Add(new GetParamAttribute(0, param, 2)); //LinkPathSize
            messages.Add(new GetParamAttribute(0, param, 3)); //LinkPath
            messages.Add(new GetParamAttribute(0, param, 4)); // Descriptor
            messages.Add(new GetParamAttribute(0, param, 5)); // DataType
            messages.Add(new GetParamAttribute(0, param, 6)); // DataSize
            messages.Add(new GetParamAttribute(0, param, 7)); // ParameterNameString
            messages.Add(new GetParamAttribute(0, param, 8)); // UnitsString
            messages.Add(new GetParamAttribute(0, param, 9)); // HelpString
            messages.Add(new GetParamAttribute(0, param, 10)); // MinValue
            messages.Add(new GetParamAttribute(0, param, 11)); // MaxValue
            messages.Add(new GetParamAttribute(0, param, 12)); // DefaultValue
            messages.Add(new GetParamAttribute(0, param, 21)); // DecimalPrecision

            // All thirteen requests share one session. A failure partway through shortens the
            // array, and the method then returns false with nothing decoded.
            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), messages.ToArray());
            if (responsesData.Length == messages.Count)
            {
                int Index = 0;
                GetParamAttributeResponse tmp = null;
                // Single-byte attributes take only the first data byte.
                IA.Attr02_LinkPathSize = new GetParamAttributeResponse(responsesData[1]).AttributeData[0];
                IA.Attr03_LinkPath = new GetParamAttributeResponse(responsesData[2]).AttributeData;
                IA.Attr04_Descriptor = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[3]).AttributeData, 0);
                IA.Attr05_DataType = new GetParamAttributeResponse(responsesData[4]).AttributeData[0];
                IA.Attr06_DataSize = new GetParamAttributeResponse(responsesData[5]).AttributeData[0];
                // The name, units and help strings start with a one-byte length, followed by the
                // text at offset 1. For example, the bytes 3, 'r', 'p', 'm' yield rpm wrapped in
                // double quotes. Index holds that length, not a position.
                tmp = new GetParamAttributeResponse(responsesData[6]);
                Index = tmp.AttributeData[0];
                IA.Attr07_ParameterNameString = ReadQuotedAscii(tmp.AttributeData, 1, Index);
                tmp = new GetParamAttributeResponse(responsesData[7]);
                Index = tmp.AttributeData[0];
                IA.Attr08_UnitsString = ReadQuotedAscii(tmp.AttributeData, 1, Index);
                tmp = new GetParamAttributeResponse(responsesData[8]);
                Index = tmp.AttributeData[0];
                IA.Attr09_HelpString = ReadQuotedAscii(tmp.AttributeData, 1, Index);

                // Data type codes not listed here, such as LREAL or WORD, leave value, minimum,
                // maximum and default null; decimal precision is still read after the switch.
                switch ((EnEipDataTypeCodes)IA.Attr05_DataType)
                {
                    // For strings, minimum and maximum are read as 16-bit unsigned values, while
                    // the value and default carry a two-byte length before the text at offset 2.
                    case EnEipDataTypeCodes.STRING:
                        IA.Attr10_MinValue = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        tmp = new GetParamAttributeResponse(responsesData[0]);
                        Index = BitConverter.ToUInt16(tmp.AttributeData, 0);
                        IA.Attr01_ParameterValue = ReadQuotedAscii(tmp.AttributeData, 2, Index);
                        tmp = new GetParamAttributeResponse(responsesData[11]);
                        Index = BitConverter.ToUInt16(tmp.AttributeData, 0);
                        IA.Attr12_DefaultValue = ReadQuotedAscii(tmp.AttributeData, 2, Index);
                        break;
                    case EnEipDataTypeCodes.BOOL:
                    case EnEipDataTypeCodes.USINT:
                    case EnEipDataTypeCodes.BYTE:
                        IA.Attr10_MinValue = new GetParamAttributeResponse(responsesData[9]).AttributeData[0];
                        IA.Attr11_MaxValue = new GetParamAttributeResponse(responsesData[10]).AttributeData[0];
                        IA.Attr01_ParameterValue = new GetParamAttributeResponse(responsesData[0]).AttributeData[0];
                        IA.Attr12_DefaultValue = new GetParamAttributeResponse(responsesData[11]).AttributeData[0];
                        break;
                    // The cast keeps the bit pattern, so a byte of 0xFF becomes -1.
                    case EnEipDataTypeCodes.SINT:
                        IA.Attr10_MinValue = (sbyte)new GetParamAttributeResponse(responsesData[9]).AttributeData[0];
                        IA.Attr11_MaxValue = (sbyte)new GetParamAttributeResponse(responsesData[10]).AttributeData[0];
                        IA.Attr01_ParameterValue = (sbyte)new GetParamAttributeResponse(responsesData[0]).AttributeData[0];
                        IA.Attr12_DefaultValue = (sbyte)new GetParamAttributeResponse(responsesData[11]).AttributeData[0];
                        break;
                    // Multi-byte types use BitConverter on the leading bytes in host byte order;
                    // for example, INT bytes 0x10 0x27 give 10000 on a little-endian host.
                    case EnEipDataTypeCodes.INT:
                        IA.Attr10_MinValue = BitConverter.ToInt16(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToInt16(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToInt16(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToInt16(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                    case EnEipDataTypeCodes.UINT:
                        IA.Attr10_MinValue = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                    case EnEipDataTypeCodes.DINT:
                        IA.Attr10_MinValue = BitConverter.ToInt32(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToInt32(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToInt32(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToInt32(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                    case EnEipDataTypeCodes.UDINT:
                        IA.Attr10_MinValue = BitConverter.ToUInt32(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToUInt32(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToUInt32(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToUInt32(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                    case EnEipDataTypeCodes.LINT:
                        IA.Attr10_MinValue = BitConverter.ToInt64(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToInt64(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToInt64(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToInt64(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                    case EnEipDataTypeCodes.ULINT:
                        IA.Attr10_MinValue = BitConverter.ToUInt64(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToUInt64(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToUInt64(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToUInt64(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                    case EnEipDataTypeCodes.REAL:
                        IA.Attr10_MinValue = BitConverter.ToSingle(new GetParamAttributeResponse(responsesData[9]).AttributeData, 0);
                        IA.Attr11_MaxValue = BitConverter.ToSingle(new GetParamAttributeResponse(responsesData[10]).AttributeData, 0);
                        IA.Attr01_ParameterValue = BitConverter.ToSingle(new GetParamAttributeResponse(responsesData[0]).AttributeData, 0);
                        IA.Attr12_DefaultValue = BitConverter.ToSingle(new GetParamAttributeResponse(responsesData[11]).AttributeData, 0);
                        break;
                }

                // Attribute 21 is the last request, so its reply is at index 12.
                IA.Attr21_DecimalPrecision = new GetParamAttributeResponse(responsesData[12]).AttributeData[0];

                ParamOut = IA;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clamps offset and length to the array so a short reply or an overstated length cannot
        /// read past the end. With 4 bytes, offset 1 and length 10 give count 3, and offset 6 gives
        /// empty text, returned as just the two quote characters. A negative length counts as zero.
        /// </summary>
        private static string ReadQuotedAscii(byte[] data, int offset, int length)
        {
            int start = Math.Min(offset, data.Length);
            int count = Math.Min(Math.Max(0, length), data.Length - start);
            return "\"" + System.Text.Encoding.ASCII.GetString(data, start, count) + "\"";
        }
        /// <summary>
        /// Only string data is encoded, as UTF-8 bytes; any other type leaves tmpData null, and
        /// null is passed into the request. result is always null, and true means only that a reply
        /// arrived.
        /// </summary>
        public bool SetInstanceAttribute(EthernetIPModule eipModule,
          ushort param, ushort Attribute, Object Data, out object result)
        {
            result = null;

            List<EthernetMessage> messages = new List<EthernetMessage>();
            byte[] tmpData = null;
            switch (Data)
            {
                case string s: tmpData = System.Text.Encoding.UTF8.GetBytes(s); break;
            }
            messages.Add(new SetParamAttribute(0, param, Attribute, tmpData));
            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), messages.ToArray());
            if (responsesData.Length == messages.Count)
            {
                return true;
            }
            return false;
        }
    }
}
