using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    [DebuggerDisplay("{Code} - {Display}")]
    public class Trip
    {
        /// <summary>
        /// The default 0 is omitted from the output, so a missing attribute reads back as trip code
        /// 0.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Code { get; set; }
        /// <summary>
        /// Evaluable to trigger scope sampling
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AvailableAsScopeTrigger { get; set; }
        [XmlElement("ShortDescription", typeof(Text))]
        public List<Text> ShortDescription { get; set; } = new List<Text>();
        [XmlElement("LongDescription", typeof(Text))]
        public List<Text> LongDescription { get; set; } = new List<Text>();
        /// <summary>
        /// Additional text for information intended to be displayed in parenthesis
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Display { get; set; } = string.Empty;
        /// <summary>
        /// The short description in the current UI language, else English, else the first given.
        /// </summary>
        [XmlIgnore]
        public string Caption => (ShortDescription.FirstOrDefault(t => t.LanguageCode == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                                  ?? ShortDescription.FirstOrDefault(t => t.LanguageCode == "en")
                                  ?? ShortDescription.FirstOrDefault())?.Value ?? string.Empty;
    }
}
