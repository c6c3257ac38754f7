using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    [DebuggerDisplay("{GroupNumber} - {Description}")]
    public class ParamGroup
    {
        [XmlAttribute]
        public int GroupNumber { get; set; }
        /// <summary>
        /// If the containing element is not readonly, then this value will define this individual group
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsReadOnly { get; set; }
        [DefaultValue(ParameterIdDisplay.GroupParameter)]
        [XmlAttribute]
        public ParameterIdDisplay IdDisplay { get; set; } = ParameterIdDisplay.GroupParameter;
        /// <summary>
        /// Adding a new parameter subclass needs a matching element name here, otherwise it cannot
        /// be serialized within a group.
        /// </summary>
        [XmlElement("compositeParameter", typeof(CompositeParameterType))]
        [XmlElement("listParameter", typeof(ListParameterType))]
        [XmlElement("logParameter", typeof(LogParameterType))]
        [XmlElement("rangeParameter", typeof(RangeParameterType))]
        [XmlElement("binaryParameter", typeof(BinaryParameterType))]
        public List<ParameterType> Items { get; set; } = new List<ParameterType>();
        /// <summary>
        /// A string, as on parameters, so it can hold more than true or false.
        /// </summary>
        [DefaultValue("true")]
        [XmlAttribute]
        public string IsVisible { get; set; } = "true";
        /// <summary>
        /// A flag to suppress the display of ranges in the monitor, and prevent changing drive parameters of this group in the drive editor
        /// this is basically a flag that contains MORE BASIC configuration parameters that are duplicated elsewhere. Apart
        /// from allowing the user to see basic parameters when in advanced mode, the user doesn't (and shouldn't need to)
        /// interact directly with these parameters
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool ShowParameterRanges { get; set; } = true;
        [XmlAttribute]
        [DefaultValue(true)]
        public bool ShowChangeVisibilityOption { get; set; } = true;
        [XmlElement("Description", typeof(Text))]
        public List<Text> Description { get; set; } = new List<Text>();
    }
}
