/*
 * Models a saved scope capture under a ScopeFile root: drive record, sampling and trigger
 * settings, connection, per-channel display records, trip annotations, notes and watch lists.
 * ChannelData is XmlIgnore, so captured samples never appear in the XML. ScopeDataRecord pairs one
 * time stamp with a value array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[Serializable]
	[XmlRoot("ScopeFile")]
	public class ScopeFile
    {
		[XmlIgnore]
		public string FilePath { get; set; } = string.Empty;

		public string Brand { get; set; } = string.Empty;

		public DriveRecord Drive { get; set; }

		public ScopeSettings Settings { get; set; }

		/// <summary>
		/// The element name selects the connection subclass, as in the parameter file.
		/// </summary>
		[XmlElement("SerialPortConnection", Type = typeof(SerialPortFileConnection))]
		[XmlElement("EthernetConnection", Type = typeof(EthernetFileConnection))]
		public FileConnection Connection { get; set; }

		public List<ChannelRecord> Channels { get; set; } = new List<ChannelRecord>();

		/// <summary>
		/// Only the Trip element name is mapped, so every annotation read from XML is a
		/// TripAnnotation. Each item sits directly under ScopeFile.
		/// </summary>
		[XmlElement("Trip", Type = typeof(TripAnnotation))]
		public List<Annotation> Annotations { get; set; } = new List<Annotation>();

		/// <summary>
		/// Not written by XmlSerializer. After a plain deserialize it stays null.
		/// </summary>
		[XmlIgnore]
		public byte[] ChannelData { get; set; }

		public byte[] UserNotes { get; set; }

		public List<string> WatchParameters { get; set; } = new List<string>();

		public List<string> WatchChartParameters { get; set; } = new List<string>();
	}

	public class ScopeDataRecord
	{
		public TimeSpan Time { get; set; }

		public double[] Values { get; set; }
	}

	[Serializable]
	public class ChannelRecord
	{
		public int Id { get; set; }

		public string Colour { get; set; } = string.Empty;

		public int SubIndex { get; set; }

		public double Scaling { get; set; }

		public double Offset { get; set; }

		public bool ShowYAxis { get; set; }

		public bool ShowZeroLine { get; set; }

		public bool IsAutoScaling { get; set; }

		public bool IsHidden { get; set; }

		public int ChannelNumber { get; set; }

		/// <summary>
		/// Not stored in the XML. Both are null after a load until code assigns them.
		/// </summary>
		[XmlIgnore]
		public bool? IsRpm { get; set; }

		[XmlIgnore]
		public bool? IsPercent { get; set; }
	}

	[Serializable]
	public class ScopeSettings
	{
		public uint SampleTime { get; set; }

		public bool IsContinuousCapture { get; set; }

		public int TriggerSource { get; set; }

		public int TriggerDigitalInput { get; set; }

		public int TriggerChannelNumber { get; set; }

		public ushort TriggerParameterId { get; set; }

		public ushort PreTrigger { get; set; }

		public byte TriggerTripCode { get; set; }

		public bool IsTriggerRisingEdge { get; set; }

		public double TriggerLevel { get; set; }
	}

	[Serializable]
	public abstract class Annotation
	{
		/// <summary>
		/// TimeMs and Code are both attributes on the same Trip element.
		/// </summary>
		[XmlAttribute]
		public double TimeMs { get; set; }
	}

	[Serializable]
	public class TripAnnotation : Annotation
	{
		[XmlAttribute]
		public int Code { get; set; }
	}
}
