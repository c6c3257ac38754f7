/*
 * Reads ProcessDataConfig records one after another from a big-endian reader until the stream
 * ends, then exposes them in read order as a read-only, countable collection.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications.Option.Generation_3
{
    public class ProcessDataConfigCollection : IReadOnlyCollection<ProcessDataConfig>
    {
        private readonly List<ProcessDataConfig> _items = new();
        internal ProcessDataConfigCollection(BigEndianBinaryReader reader)
        {
            // Relies on each ProcessDataConfig constructor advancing the reader past its own
            // record; an empty stream leaves the collection empty.
            while (reader.Position < reader.BaseStream.Length)
                _items.Add(new ProcessDataConfig(reader));
        }

        public IEnumerator<ProcessDataConfig> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public int Count => _items.Count;
    }
}
