/*
 * Holds the localized tool strings under a StringRepro root. Each String element has an integer Id
 * and one Value element per language. OpenRepro rebuilds the whole structure from an in-memory
 * byte array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace BelsaBex.UserFiles.OTP
{
	[Serializable]
	[XmlRoot("StringRepro")]
	public class ToolStringsRepro
	{
		[XmlElement("String", Type = typeof(ToolString))]
		public List<ToolString> ToolStrings { get; set; } = new List<ToolString>();

		[XmlAttribute("FileVersion")]
		[DefaultValue(0)]
		public int FileVersion { get; set; }

		/// <summary>
		/// Makes a new XmlSerializer and reads the bytes through a MemoryStream disposed on return.
		/// Malformed XML makes Deserialize throw InvalidOperationException. The as-cast gives null
		/// instead of throwing on a type mismatch.
		/// </summary>
		public static ToolStringsRepro OpenRepro(byte[] unsignedBytes)
		{
			using (MemoryStream ms = new MemoryStream(unsignedBytes))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ToolStringsRepro));
				return serializer.Deserialize(ms) as ToolStringsRepro;
			}
		}
	}

	[Serializable]
	public class ToolString
	{
		[XmlAttribute("Id")]
		public int Id { get; set; }

		/// <summary>
		/// nameof gives the element name "Value". Unlike Text, LanguageCode has no DefaultValue, so
		/// it is always written, even for "en".
		/// </summary>
		[XmlElement(nameof(ToolStringValue.Value), Type = typeof(ToolStringValue))]
		public List<ToolStringValue> ToolStrings { get; set; } = new List<ToolStringValue>();
	}

	[Serializable]
	public class ToolStringValue
	{
		[XmlAttribute("LanguageCode")]
		public string LanguageCode { get; set; } = "en";

		[XmlText]
		public string Value { get; set; } = string.Empty;
	}
}
