/*
 * Value types that group a transfer status, the decoded scope header and the sample packets;
 * copying one copies the array references, not the arrays themselves.
 */
using System;

namespace BelsaBex.Communications.Scope;

public struct ScopeDataStream
{
        public ScopeTransferStatus TransferStatus { get; set; }
        public ScopeDataPacket[] DataPackets { get; set; }
        public ScopeInfo ScopeInfo { get; set; }
}

public struct ScopeDataPacket
{
        public TimeSpan TimeStamp { get; set; }
        public decimal[] Values { get; set; }
        public int[] Units { get; set; }
}
