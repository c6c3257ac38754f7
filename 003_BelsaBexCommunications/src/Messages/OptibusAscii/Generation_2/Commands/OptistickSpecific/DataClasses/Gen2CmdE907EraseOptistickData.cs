/*
 * Holds the erase request word, either parsed from received bytes or built by the caller and
 * written as one 16-bit value. Five boolean properties each own one bit of the private EraseData
 * word. Bits 0 to 3 select E, P, eco and PLC data, and bit 15 selects a full format. Each setter
 * changes only its own bit, so the properties can be set in any order.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE907EraseOptistickData : Gen2CmdE9Data, IGen2CmdE9SendData
    {
        public Gen2CmdE907EraseOptistickData(byte[] dataBytes) : base(dataBytes)
        {
            EraseData = Reader.ReadUInt16();
        }

        public Gen2CmdE907EraseOptistickData()
        {
        }

        /// <summary>
        /// Starts at zero in the send-side constructor, so only the bits set through the properties
        /// are sent.
        /// </summary>
        private int EraseData { get; set; }

        public bool EraseEData
        {
            get => Convert.ToBoolean(EraseData & 0x0001);
            set
            {
                if (value)
                {
                    EraseData |= 0x0001;
                }
                else
                {
                    // Clearing uses a 16-bit mask, which also drops any bits above bit 15.
                    EraseData &= 0xFFFE;
                }
            }
        }

        public bool ErasePData
        {
            get => Convert.ToBoolean(EraseData & 0x0002);
            set
            {
                if (value)
                {
                    EraseData |= 0x0002;
                }
                else
                {
                    EraseData &= 0xFFFD;
                }
            }
        }

        public bool EraseEcoData
        {
            get => Convert.ToBoolean(EraseData & 0x0004);
            set
            {
                if (value)
                {
                    EraseData |= 0x0004;
                }
                else
                {
                    EraseData &= 0xFFFB;
                }
            }
        }

        public bool ErasePlcData
        {
            get => Convert.ToBoolean(EraseData & 0x0008);
            set
            {
                if (value)
                {
                    EraseData |= 0x0008;
                }
                else
                {
                    EraseData &= 0xFFF7;
                }
            }
        }

        public bool FormatAllData
        {
            // Setting both EraseEData and FormatAllData gives 0x8001 on the wire.
            get => Convert.ToBoolean(EraseData & 0x8000);
            set
            {
                if (value)
                {
                    EraseData |= 0x8000;
                }
                else
                {
                    EraseData &= 0x7FFF;
                }
            }
        }

        public byte[] Serialise()
        {
            Writer.WriteUInt16(EraseData);
            return Writer.Serialise();
        }
    }
}
