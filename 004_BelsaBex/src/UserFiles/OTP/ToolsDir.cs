/*
 * Lists tools under a ToolsDir root. Each Tool has localized Name and Description elements, File
 * and Icon attributes, and a minimum version element.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[System.Serializable]
	[XmlRoot("ToolsDir")]
	public class ToolsDir
	{
		[XmlElement(nameof(Tool), Type = typeof(Tool))]
		public List<Tool> Tools { get; set; } = new List<Tool>();
	}

	[System.Serializable]
	public class Tool
	{
		[XmlElement(nameof(Name), Type = typeof(Text))]
		public List<Text> Name { get; set; } = new List<Text>();

		[XmlAttribute("File")]
		[DefaultValue("")]
		public string File { get; set; } = "";

		[XmlAttribute("Icon")]
		[DefaultValue("")]
		public string Icon { get; set; } = "";

		[XmlElement(nameof(Description), Type = typeof(Text))]
		public List<Text> Description { get; set; } = new List<Text>();

		[XmlElement(nameof(MinimumIxviVelVersion))]
		public IdlVersionXml MinimumIxviVelVersion { get; set; } = new IdlVersionXml(new IdlVersion(new System.Version(0, 0, 0, 0), "", ""));
	}
}
