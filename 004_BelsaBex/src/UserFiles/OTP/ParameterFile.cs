/*
 * Holds the XML model of a saved parameter file, rooted at a ParamFile element. XmlSerializer
 * builds it from the drive record, brand, the parameter list, the watch lists, one connection
 * element and user notes. Element names choose concrete types: Param or LogParam for parameters,
 * SerialPortConnection or EthernetConnection for the connection. FilePath is excluded from the
 * XML, so it is empty after a load until the caller sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[Serializable]
	[DebuggerDisplay("ParamFile {" + nameof(Drive) + "." + nameof(DriveRecord.IdCodeHex) + "} {" + nameof(Drive) + "." + nameof(DriveRecord.DrivesActualDatabaseVersion) + "}")]
	[XmlRoot("ParamFile")]
	public class ParameterFile
	{
		[XmlIgnore]
		public string FilePath { get; set; } = string.Empty;

		public string Brand { get; set; } = string.Empty;

		public DriveRecord Drive { get; set; }

		/// <summary>
		/// With DefaultValue(false), a false value is not written, and a missing element reads back
		/// as false.
		/// </summary>
		[DefaultValue(false)]
		public bool IsUserDefaultSpecified { get; set; }

		public Parameters Parameters { get; set; } = new Parameters();

		public List<string> WatchParameters { get; set; } = new List<string>();

		public List<string> WatchChartParameters { get; set; } = new List<string>();

		/// <summary>
		/// The element name picks the subclass. A null Connection writes no element.
		/// </summary>
		[XmlElement("SerialPortConnection", Type = typeof(SerialPortFileConnection))]
		[XmlElement("EthernetConnection", Type = typeof(EthernetFileConnection))]
		public FileConnection Connection { get; set; }

		/// <summary>
		/// XmlSerializer writes a byte array as base64 text.
		/// </summary>
		public byte[] UserNotes { get; set; }
	}

	public class Parameters
	{
		public Parameters()
		{
		}

		/// <summary>
		/// These attributes remove the usual list wrapper, so Param and LogParam elements sit
		/// directly inside Parameters, in list order, and may be mixed.
		/// </summary>
		[XmlElement(nameof(Param), Type = typeof(Param))]
		[XmlElement(nameof(LogParam), Type = typeof(LogParam))]
		public List<StorableParameter> Items { get; set; } = new List<StorableParameter>();
	}

	public abstract class StorableParameter
	{
		[XmlAttribute]
		public string Id { get; set; } = string.Empty;

		/// <summary>
		/// An empty description is not written and reads back as the initializer's empty string.
		/// </summary>
		[DefaultValue("")]
		public string UserDescription { get; set; } = string.Empty;

		public bool IsVisibleByUser { get; set; }

		public bool IsUsedInPlcProgram { get; set; }
	}

	[Serializable]
	[DebuggerDisplay("{" + nameof(Id) + "} - {" + nameof(Value) + "}")]
	public class Param : StorableParameter
	{
		public decimal Value { get; set; }

		public decimal Min { get; set; }

		public decimal Max { get; set; }

		[DefaultValue(0)]
		public decimal Boundary { get; set; }

		[DefaultValue(0)]
		public decimal Symbol { get; set; }

		public decimal UserDefault { get; set; }
	}



	[Serializable]
	public class LogParam : StorableParameter
	{
		public List<LogSubParam> SubParams { get; set; } = new List<LogSubParam>();
	}

	public class LogSubParam
	{
		public int Value { get; set; }

		public int Min { get; set; }

		public int Max { get; set; }

		public int Boundary { get; set; }

		public int Symbol { get; set; }
	}

	[Serializable]
	[XmlInclude(typeof(SerialPortFileConnection))]
	public abstract class FileConnection
	{
		/// <summary>
		/// Written as an attribute on whichever connection element is chosen, using the enum member
		/// name.
		/// </summary>
		[XmlAttribute]
		public ConnectionTypeXml Type { get; set; }
	}

	[Serializable]
	public class SerialPortFileConnection : FileConnection
	{
		[DefaultValue("")]
		public string SerialPort { get; set; } = string.Empty;
	}

	[Serializable]
	public class EthernetFileConnection : FileConnection 
	{ 
		[DefaultValue("")]
		public string PeerIp { get; set; } = string.Empty;

		[DefaultValue("")]
		public string ClientIp { get; set; } = string.Empty;
	}
}

namespace BelsaBex.UserFiles
{
	[Serializable]
	public enum ConnectionTypeXml
	{
		Usb,

		Serial,

		BluetoothClassic,

		BluetoothLowEnergy,

		BluetoothLowEnergyDongle,

		Ethernet
	}
}
