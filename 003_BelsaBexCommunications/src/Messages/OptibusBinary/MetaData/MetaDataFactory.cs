/*
 * Turns raw metadata bytes into typed metadata objects and creates the terminator metadata for
 * sending. Build checks the first byte. The MetaDataReceive constructor then reads that same byte
 * again as Id, using a big-endian reader. Only the terminator id is recognised, and any other
 * leading byte throws. GetMetaDataId maps a send object back to its id byte.
 */
using System;
using BelsaBex.Communications.Messages.OptibusBinary.MetaData.Types;

namespace BelsaBex.Communications.Messages.OptibusBinary.MetaData
{
    internal class MetaDataFactory
    {
        public MetaDataReceive Build(byte[] messageBytes)
        {
            // The id check needs at least one byte, so an empty array fails on this index before
            // any metadata object is created.
            if (messageBytes[0] == (byte)MetaDataId.Terminator)
            {
                return new Id00TerminatorReceive(messageBytes);
            }
            else
            {
                throw new ArgumentException($"Unknown id 0x{messageBytes[0]:X2}");
            }
        }

        public Id00TerminatorSend Id00Terminator()
        {
            return new Id00TerminatorSend();
        }

        public static byte GetMetaDataId(MetaDataSend sendData)
        {
            return sendData switch
            {
                Id00TerminatorSend => 0,
                _ => throw new ArgumentException()
            };
        }
    }

    internal abstract class MetaDataReceive : IMetaData
    {
        protected MetaDataReceive(byte[] metaDataBytes)
        {
            Reader = new BigEndianBinaryReader(metaDataBytes);
            Id = Reader.ReadEnumByte<MetaDataId>();
        }
        
        protected BigEndianBinaryReader Reader { get; }
        /// <summary>
        /// Id is taken from the first byte, so a derived class's further reads through Reader start
        /// at the byte after the id.
        /// </summary>
        public MetaDataId? Id { get; }
    }
}
