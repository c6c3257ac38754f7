using BelsaBex.Communications.Extensions;

namespace BelsaBex.Communications.Scope
{
    /// <summary>
    /// Contains the data captured in the scope
    /// </summary>
    public class GenScopeTriggerData
    {
        /// <summary>
        /// The data captured on channel 1
        /// </summary>
        public int[] Channel1Data { get; internal set; }

        /// <summary>
        /// The data captured on channel 2
        /// </summary>
        public int[] Channel2Data { get; internal set; }

        /// <summary>
        /// The data capture on channel 3
        /// </summary>
        public int[] Channel3Data { get; internal set; }

        /// <summary>
        /// The data in channel 4
        /// </summary>
        public int[] Channel4Data { get; internal set; }
    }
}
