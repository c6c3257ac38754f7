/*
 * Root ProjectFile element holding the project name, brand, creation time and last-save time.
 * FilePath is not serialized.
 */
using System;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[Serializable]
	[XmlRoot("ProjectFile")]
	public class ProjectFile
	{

		public DateTime LastSavedDateTime { get; set; }

		public DateTime CreationDateTime { get; set; }

		[XmlIgnore]
		public string FilePath { get; set; } = string.Empty;

		public string Brand { get; set; } = string.Empty;

		public string ProjectName { get; set; } = string.Empty;
	}
}
