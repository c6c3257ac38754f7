/*
 * Root ScopeConfigSettings element storing channel and trigger setup with the drive generation, id
 * code and database version it belongs to, plus the watch lists. FilePath is not serialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[System.Serializable]
	[XmlRoot("ScopeConfigSettings")]
	public class ScopeConfigSettingsFile
    {
		[XmlIgnore]
		public string FilePath { get; set; }

		public string Brand { get; set; }

		public int DriveGeneration { get; set; }

		public int DriveIdCode { get; set; }

		public IdlVersionXml DriveDatabaseVersion { get; set; }

		/// <summary>
		/// Each name is its own Name element with a LanguageCode attribute, one per language.
		/// </summary>
		[XmlElement("Name", Type = typeof(Text))]
		public List<Text> Names { get; set; } = new List<Text>();

		public List<ChannelRecord> Channels { get; set; } = new List<ChannelRecord>();

		public ScopeSettings Settings { get; set; }

		public List<string> WatchParameters { get; set; } = new List<string>();

		public List<string> WatchChartParameters { get; set; } = new List<string>();
	}
}
