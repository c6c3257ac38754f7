/*
 * Builds one outgoing frame: the target address, a Self source scheme, the transaction id, the
 * response size limit, optional meta data, an automatic terminator and the command payload. The
 * total length is patched into the first two bytes afterwards. The constructor takes the next id
 * from a counter owned by the caller, and the MetaData and Data setters accept only send-side
 * types. GetOverHeadSizeWithoutPayload reuses Build on a throwaway message to measure everything
 * except the payload.
 */
using System;
using System.IO;
using System.Linq;
using BelsaBex.Communications.Messages.OptibusBinary.MetaData;
using BelsaBex.Communications.Messages.OptibusBinary.MetaData.Types;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

namespace BelsaBex.Communications.Messages.OptibusBinary
{
    internal class OptibusBinarySend : IOptibusBinary
    {
        private PayloadSend     _data;
        private MetaDataSend[]  _metaData;

        public OptibusBinarySend(ref byte txId)
        {
            IncrementTxId(ref txId);
        }

        public ushort           MaxResponseSize { get; set; }
        public DeviceAddress    Address         { get; set; }
        public byte             TxId            { get; private set; }

        public IMetaData[] MetaData
        {
            get => _metaData;
            
            set
            {
                if (value == null)
                {
                    _metaData = null;
                    return;
                }

                // Receive-side meta data is refused. A terminator is refused as well, because
                // Build writes TerminatorBytes after the caller's entries on every call.
                if (value is not MetaDataSend[] rMetaData)
                {
                    throw new ArgumentException("Meta data should be send type");
                }

                if (value.OfType<Id00TerminatorSend>().Any())
                {
                    throw new ArgumentException("Terminator will be added automatically");
                }
                
                _metaData = rMetaData;
            }
        }

        public IPayload Data
        {
            get => _data;

            set
            {
                // Null is rejected too, since the is-not test fails for null. Build needs _data
                // whenever buildWithPayload is true.
                if (value is not PayloadSend payload)
                {
                    throw new ArgumentException("Payload data should be send type");
                }
                _data = payload;
            }
        }

        /// <summary>
        /// Gives the message the counter's value, never 0, and advances the caller's counter. At
        /// 255 the counter wraps to 0 in an unchecked context, and the next message maps that back
        /// to 1, so ids run 254, 255, 1, 2.
        /// </summary>
        private void IncrementTxId(ref byte txId)
        {
            if (txId == 0)
            {
                txId = 1;
            }
            
            TxId =  txId;
            txId++;
        }

        /// <summary>
        /// Built once and shared by every message; it is written after any meta data in each frame.
        /// </summary>
        private static byte[] TerminatorBytes = new Id00TerminatorSend().Build();
        
        public byte[] Build(bool buildWithPayload = true)
        {
            using (var writer = new BigEndianBinaryWriter())
            {
                // Two-byte placeholder for the frame length, overwritten once the final size is
                // known.
                writer.Write((UInt16)0);

                writer.WriteEnum(Address.Scheme);

                // Slot and OptiFlow each write their one address byte and then jump into the Self
                // case, so all three schemes share the rest of the layout. Any other scheme
                // throws.
                switch (Address.Scheme)
                {
                    case AddressingScheme.Slot:
                        writer.WriteByte(Address.Slot);
                        goto case AddressingScheme.Self;

                    case AddressingScheme.OptiFlow:
                        writer.WriteByte(Address.OptiFlowId);
                        goto case AddressingScheme.Self;

                    case AddressingScheme.Self:
                        // The source scheme is written as Self whatever the target scheme is.
                        writer.WriteEnum(AddressingScheme.Self);
                        ((BinaryWriter)writer).Write(TxId);
                        writer.Write(MaxResponseSize);

                        // Write meta data
                        if (_metaData != null)
                        {
                            foreach (var metaData in _metaData)
                            {
                                writer.Write(metaData.Build());
                            }
                        }

                        writer.Write(TerminatorBytes);

                        // Write payload                       
                        if (buildWithPayload)
                        {
                            writer.Write(_data.Build());
                        }

                        // At this point Position equals the full frame length. For example, Slot
                        // addressing with no meta data has 2 + 1 + 1 + 1 + 1 + 2 = 8 bytes before
                        // the terminator and payload.
                        UInt16 dataLength = (ushort)writer.Position;

                        writer.Rewind();
                        writer.Write(dataLength);

                        return writer.Serialise();

                    default:
                        throw new NotSupportedException($"{Address.Scheme} not supported currently");
                }
            }
        }

        /// <summary>
        /// Returns the frame size without the payload for this address and meta data, so callers
        /// can work out how much payload fits. A Ping payload is set only because the Data setter
        /// rejects null, and it is not written because buildWithPayload is false. The local txId
        /// keeps the measurement from advancing any real counter.
        /// </summary>
        public static int GetOverHeadSizeWithoutPayload(DeviceAddress address, 
                                                        MetaDataSend[] datas = null)
        {
            IMetaData[] metaDatas;
            if (datas is IMetaData[] baseData)
            {
                metaDatas = baseData;
            }
            else
            {
                metaDatas = datas != null ? throw new ArgumentException("wrong meta data type", nameof(datas)) : null;
            }

            byte txId = 1;
            var message = new OptibusBinarySend(ref txId)
            {
                Address = address,
                MaxResponseSize = UInt16.MaxValue,
                MetaData = metaDatas,
                Data = new Cmd00PingSend()
            };

            return message.Build(buildWithPayload: false).Length;
        }
    }
}
