using System;
using System.Collections.Generic;
using System.IO;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.IxviVel.UserFiles.OTP
{
    /// <summary>
    /// The sample data of a scope file, kept in <see cref="ScopeFile.ChannelData"/>: one record
    /// after another, each its time in ticks, its number of values and the values.
    /// </summary>
    public static class ScopeFileExtensions
    {
        public static void SetData(this ScopeFile file, ScopeDataRecord[] records)
        {
            using (var memory = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memory))
                {
                    foreach (ScopeDataRecord record in records)
                    {
                        writer.Write(record.Time.Ticks);
                        writer.Write(record.Values.Length);
                        foreach (double value in record.Values)
                        {
                            writer.Write(value);
                        }
                    }
                }
                file.ChannelData = memory.ToArray();
            }
        }

        /// <summary>
        /// The records of the file; none when it has no data.
        /// </summary>
        public static ScopeDataRecord[] GetData(this ScopeFile file)
        {
            var records = new List<ScopeDataRecord>();
            if (file.ChannelData == null)
            {
                return records.ToArray();
            }

            using (var reader = new BinaryReader(new MemoryStream(file.ChannelData)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var record = new ScopeDataRecord { Time = TimeSpan.FromTicks(reader.ReadInt64()) };
                    record.Values = new double[reader.ReadInt32()];
                    for (int i = 0; i < record.Values.Length; i++)
                    {
                        record.Values[i] = reader.ReadDouble();
                    }
                    records.Add(record);
                }
            }
            return records.ToArray();
        }
    }
}
