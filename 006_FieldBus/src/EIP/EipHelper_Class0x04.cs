/*
 * Reads and writes attributes of the assembly class through the inherited TCP exchange, using one
 * short session per call. Class attribute 2 gives the highest instance number, instance attributes
 * 3 and 4 give the data and its size, and a setter writes any attribute from raw bytes. Each
 * method returns true only when every request got a reply buffer, which says nothing about the
 * status inside it, and passes the decoded result out as an object.
 */
namespace FieldBus.EIP
{
    using FieldBus.Modules;
    using System;
    using System.Collections.Generic;
    using System.Net;


    public class EipHelper_Class0x04 : EipHelper
    {
        /// <summary>
        /// Holds the decoded class attributes; only attribute 2 is filled.
        /// </summary>
        public class CIP_ClassAttributes
        {
            public ushort Attr02_MaxInstance = 0;
        }

        public class CIP_InstanceAttributes
        {
            public byte[] Attr03_Data = null;                 //(Assy data)
            public ushort Attr04_DataSize = 0;
        }

        /// <summary>
        /// Requests attribute 2 with instance 0 and reads the first two reply bytes as a 16-bit
        /// value in host byte order. On false, DataOut stays null.
        /// </summary>
        public bool GetClassAttributes(EthernetIPModule eipModule,
          out object DataOut)
        {
            DataOut = null;
            // Attr #1 Revision - Not implemented
            //         #2  Max instance - get this to determine how many instances
            //         #3  Number of instances currently created - Not implemented
            //         #4  Optional attribute list - Not implemented
            //         #5  Optional service list - Not implemented
            //         #6  Maximum ID number of class attributes - Not implemented
            //         #7  Maximum ID number of instance attributes - Not implemented
            CIP_ClassAttributes CA = new CIP_ClassAttributes();

            List<EthernetMessage> messages = new List<EthernetMessage>();
            messages.Add(new GetAssemblyAttribute(0, 0, 2));
            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), messages.ToArray());
            if (responsesData.Length == messages.Count)
            {
                CA.Attr02_MaxInstance = BitConverter.ToUInt16(new GetAssemblyAttributeResponse(responsesData[0]).AttributeData, 0);
                DataOut = CA;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both requests share one session. Reply 0 is the raw data, and reply 1 is the size, read
        /// from its first two bytes.
        /// </summary>
        public bool GetInstanceAttributes( EthernetIPModule eipModule,
          ushort param, out object DataOut)
        {
            DataOut = null;

            CIP_InstanceAttributes IA = new CIP_InstanceAttributes();

            List<EthernetMessage> requests = new List<EthernetMessage>();
            requests.Add(new GetAssemblyAttribute(0, param, 3));
            requests.Add(new GetAssemblyAttribute(0, param, 4)); // get the datasize
            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), requests.ToArray());
            if (responsesData.Length == requests.Count)
            {
                IA.Attr03_Data = new GetAssemblyAttributeResponse(responsesData[0]).AttributeData;
                IA.Attr04_DataSize = BitConverter.ToUInt16(new GetParamAttributeResponse(responsesData[1]).AttributeData, 0);

                DataOut = IA;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Data goes into the request unchanged. result is always null, and true means only that a
        /// reply arrived.
        /// </summary>
        public bool SetInstanceAttribute(EthernetIPModule eipModule,
          ushort param, ushort Attribute, byte[] Data, out object result)
        {
            result = null;

            List<EthernetMessage> messages = new List<EthernetMessage>();
            messages.Add(new SetAssemblyAttribute(0, param, Attribute, Data));
            byte[][] responsesData = this.SendDataTcp(IPAddress.Parse(eipModule.IpAddress), messages.ToArray());
            if (responsesData.Length == messages.Count)
            {
                return true;
            }
            return false;
        }
    }
}
