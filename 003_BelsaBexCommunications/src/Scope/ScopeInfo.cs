using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Parameters;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;

namespace BelsaBex.Communications.Scope
{
    ///<summary>
    /// Represents a serialized version of the scope code used by optibus
    ///</summary>
    [XmlType("scopeinfo")]
    [SuppressMessage("Usage", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "Not a library")]
    [SuppressMessage("Maintainability", "CA1510:Use ArgumentNullException throw helper", Justification = "Will need to manipulate the exception before throwing so this approach is the most flexible.")]
    public class ScopeInfo
    {
        /// <summary>
        /// The BinaryReader is not disposed here, so the stream stays open for the caller.
        /// </summary>
        public ScopeInfo(Stream stream) : this(new BinaryReader(stream))
        {
        }

        /// <summary>
        /// Reads the header from the reader's current position. A bad magic number or an
        /// unsupported scheme only clears IsValid and leaves every other property at its default. A
        /// short stream throws EndOfStreamException from the reader.
        /// </summary>
        public ScopeInfo(BinaryReader reader)
        {
            Id = reader.ReadUInt32();

            //The code is obfuscated (ergh!), so need
            //to reverse the endian-ness first.
            var leId = Sco ^ Id.ReverseEndianness();

            //and check that the MS 24-bits match the id
            if ((leId & 0xFFFFFF00) != 0)
            {
                // Returning early leaves DataList null.
                IsValid = false;
                return;
            }

            //Deduce the scheme
            if (Enum.IsDefined(typeof(SupportedSchemes), leId) == false)
            {
                IsValid = false;
                return;
            }

            IsValid = true;

            if (leId == 0x00)
            {
                //We got header scheme 0
                DecodeScheme0(reader);
            }
            else
            {
                //the header belongs to an unknown header then
                //we cannot understand how to decode
                IsValid = false;
                // Only reachable if SupportedSchemes gains a member without a matching decoder.
                throw new ArgumentException($"Failed to decode scheme {leId}", "scheme");
            }
        }

        /// <summary>
        /// Indicates whether the data is valid or not
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// The trigger position in the captured data 
        /// </summary>
        public uint ActualTriggerPosition { get; private set; }

        /// <summary>
        /// Which chnnel or digital input triggers the capture
        /// </summary>
        public byte TriggerChannelOrDigitalInput { get; private set; }

        /// <summary>
        /// Which trip triggers this capture
        /// </summary>
        public byte TriggerTripCode { get; private set; }

        /// <summary>
        /// What parameter triggers the trigger
        /// </summary>
        public ushort TriggerSourceParameter { get; private set; }

        /// <summary>
        /// The datalist of configuration
        /// </summary>
        public List<ChannelConfig> DataList { get; private set; }

        /// <summary>
        /// The parameter value that triggers the capture
        /// </summary>
        public decimal TriggerThreshold { get; private set; }
        public byte TriggerEdgeDetect { get; private set; }
        public byte TriggerSource { get; private set; }
        public ushort PreTrigger { get; private set; }
        public uint StartTimeStamp { get; private set; }
        public uint NumOfDataSamplesRecorded { get; private set; }
        public uint MaxNumOfPoints { get; private set; }
        public uint SampleTime { get; private set; }
        public byte CaptureMode { get; private set; }
        public byte NumOfChannelsUsed { get; private set; }

        /// <summary>
        /// The data size of data. Use <see cref="Is32Bit"/> instead
        /// </summary>
        public byte DataSize { get; private set; }

        /// <summary>
        /// Indicates whether the capture was in 32 bits or not
        /// </summary>
        public bool Is32Bit { get; set; }//Introduced for legacy reasons. DataSize should be converted to an enum

        /// <summary>
        /// How many channels are avaialble. This is merely for legacy
        /// reasons really as hardware has moved on since then.
        /// </summary>
        public byte NumOfChannelsAvailable { get; private set; }
        public uint SerialNumLs { get; private set; }
        public uint SerialNumMs { get; private set; }
        public ushort DriveId { get; private set; }
        public byte Brand { get; private set; }
        public uint HeaderCrc { get; private set; }

        /// <summary>
        /// The size of just the header (not header + data)
        /// </summary>
        internal uint HeaderSize { get; private set; }

        /// <summary>
        /// The id is actually a 32-bits we you need more bits!
        /// </summary>
        internal uint Id { get; private set; }
        
        /// <summary>
        /// The magic number.
        /// </summary>
        private const uint Sco = 0x53434F << 8;

        private void DecodeScheme0(BinaryReader reader)
        {
            //Start by reading general details about the header
            //WORD 1 (done)
            HeaderSize = reader.ReadUInt32();
            
            // The length check runs only for a MemoryStream. Other streams are not checked against
            // HeaderSize.
            if(reader.BaseStream is MemoryStream memoryStream && memoryStream.Length < HeaderSize)
            {
                throw new ArgumentException();
            }

            //WORD 2 (done)
            HeaderCrc = reader.ReadUInt32();

            //WORD 3
            DriveId = reader.ReadUInt16();
            reader.ReadByte(); //padding
            Brand = reader.ReadByte();
            // Protocol type is read only to advance the reader.
            reader.ReadUInt32();//Protocol type

            //WORD 4
            SerialNumLs = reader.ReadUInt32();

            //WORD 5
            SerialNumMs = reader.ReadUInt32();

            //WORD 6
            reader.ReadByte(); //Scheme type - it is known already
            NumOfChannelsAvailable = reader.ReadByte();
            NumOfChannelsUsed = reader.ReadByte();
            DataSize = reader.ReadByte();
            // Any DataSize other than 4 is treated as not 32-bit.
            Is32Bit = DataSize == 4;

            //WORD 7
            CaptureMode = reader.ReadByte();
            reader.ReadByte();//padding
            reader.ReadByte();
            reader.ReadByte();

            //WORD 8
            SampleTime = reader.ReadUInt32();

            //WORD 9
            MaxNumOfPoints = reader.ReadUInt32();

            //WORD 10
            NumOfDataSamplesRecorded = reader.ReadUInt32();

            //WORD 11
            StartTimeStamp = reader.ReadUInt32();

            //WORD 12
            PreTrigger = reader.ReadUInt16();
            TriggerSource = reader.ReadByte();
            TriggerChannelOrDigitalInput = reader.ReadByte();

            //WORD 13
            TriggerThreshold = reader.ReadInt32() / 10.0M;

            //WORD 14
            TriggerSourceParameter = reader.ReadUInt16();
            TriggerEdgeDetect = reader.ReadByte();
            TriggerTripCode = reader.ReadByte();

            //WORD 15
            ActualTriggerPosition = reader.ReadUInt32();

            //WORD 16+...
			DataList = new List<ChannelConfig>();
            // Every slot up to the available count is read, even unused ones, to stay aligned with
            // the layout. Only slots with a nonzero parameter are kept, so DataList can hold fewer
            // entries than NumOfChannelsUsed.
            for (byte i = 0; i < NumOfChannelsAvailable; i++)
            {
                var parameter = reader.ReadUInt32();
                var noOfDp = reader.ReadByte();
                var units = reader.ReadByte();
                var dataSigned = reader.ReadByte();
                reader.ReadByte();//padding
                if (parameter > 0)
                {
                    DataList.Add(
                        new ChannelConfig()
                        {
                            DecimalPlaces = noOfDp,
                            Units = units,
                            IsSigned = (dataSigned & 0x01) > 0,
                            Parameter = new IdlParameterObject((byte)(parameter / 100),
                            (byte)(parameter % 100), (byte)0)
                        });
                }
            }
        }

        /// <summary>
        /// The one scheme.
        /// </summary>
        [SuppressMessage("Design", "CA1028:Enum Storage should be Int32", Justification = "The byte here relates to a Header Scheme. I'm not saying it's ideal however it should match the protocol as we do not know what's supported by older drives. So portability is much higher this way.")]
        private enum SupportedSchemes : uint
        {
            /// <summary>
            /// Scheme 0
            /// </summary>
            Scheme0 = 0,
        }
    }
}
