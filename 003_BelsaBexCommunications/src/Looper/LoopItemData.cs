/*
 * Holds the mutable state of one looped object: its value (Unknown until set), the monitors each
 * mapped to an int, priority, last update time and optional single-read values.
 */
using System.Collections.Concurrent;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Looper
{
    internal record LoopItemData
    {
        public ObjectIdentifier Id { get; set; }
        public ValueWithStatus Value { get; set; } = ValueWithStatus.Unknown;
        public Dictionary<ParameterMonitor, int> Clients { get; } = new();
        public ParameterPriority Priority { get; set; }
        public DateTime LastUpdated { get; set; }
        public ReadSingleParameterValues? SingleReadValues { get; set; }
    }
}
