/*
 * Converts scope samples, from either a streamed packet set or stored records, into a time axis
 * plus one column of doubles per sensor channel for charting. Both GetData overloads take the
 * channel count from the first entry and turn the input, which holds one row per sample, into one
 * array per channel.
 */
using BelsaBex.Communications.Scope;
using BelsaBex.UserFiles.OTP;

using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviVelStudio2.ViewModels
{
    public class SciChartData
    {
        /// <summary>
        /// Holds one timestamp per sample, and every array in Values uses this same length and
        /// index.
        /// </summary>
        public TimeSpan[] Times { get; private set; } = Array.Empty<TimeSpan>();
        public List<double[]> Values { get; } = new List<double[]>(); 

        /// <summary>
        /// Expects at least one packet, because the first packet's value count sets how many
        /// columns are built.
        /// </summary>
        public static SciChartData GetData(ScopeDataStream packet)
        {
            SciChartData result = new SciChartData();

            int length = packet.DataPackets.Length;
            int sensorValueCount = packet.DataPackets[0].Values.Length;

            result.Times = new TimeSpan[length];
            for (int i = 0; i < packet.DataPackets.Length; i++)
            {
                var timePacket = packet.DataPackets[i];
                result.Times[i] = timePacket.TimeStamp;
            }

            // Values[0] contains the first sensor values for all x
            // Values[1] contains the second sensor values for all x
            // etc.
            int j = 0;
            // The do-while always adds at least one column, so a first packet with no values still
            // gives a single all-zero column; for example, three packets of two values each give
            // two arrays of length three.
            do
            {
                double[] xData = new double[length];
                int l = packet.DataPackets.Length;
                for(int k = 0; k < l; k++)
                {
                    var dataPacket = packet.DataPackets[k];
                    // A packet shorter than the first leaves this slot at 0, and values beyond the
                    // first packet's count are never read.
                    if(dataPacket.Values.Length > j)
                    {
                        xData[k] = ((IComparable)dataPacket.Values[j]).ToDouble();
                    }
                }

                result.Values.Add(xData);

                j++;
            } while (j < sensorValueCount);

            return result;
        }

        public static SciChartData GetData(ScopeDataRecord[] dataRecords)
        {
            SciChartData result = new SciChartData();

            int length = dataRecords.Length;
            // Unlike the stream overload, this one rejects an empty array explicitly before it
            // indexes the first record.
            if (length == 0)
            {
                throw new ArgumentException("Cannot get data from nothing");
            }
            int sensorValueCount = dataRecords[0].Values.Length;

            result.Times = new TimeSpan[length];
            for (int i = 0; i < length; i++)
            {
                var dataRecord = dataRecords[i];
                result.Times[i] = dataRecord.Time;
            }

            // Values[0] contains the first sensor values for all x
            // Values[1] contains the second sensor values for all x
            // etc.
            int j = 0;
            do
            {
                double[] xData = new double[length];
                for (int i = 0; i < length; i++)
                {
                    var dataRecord = dataRecords[i];
                    if (dataRecord.Values.Length > j)
                    {
                        xData[i] = dataRecord.Values[j].ToDouble();
                    }
                }

                result.Values.Add(xData);

                j++;
            } while (j < sensorValueCount);

            return result;
        }
    }
}
