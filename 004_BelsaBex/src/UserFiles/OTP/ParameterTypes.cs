/*
 * Declares the parameter model read from definition XML. ParameterType carries the shared
 * attributes and descriptions, and five subclasses add their own data. List parameters add
 * options, log and range parameters add scaling and range text, and binary parameters add bit
 * captions. Composites are built from components, each wrapping one list, range or binary item
 * with a bit shift and width. XmlInclude on the base class and the XmlElement choices on the
 * containing lists decide which subclass XmlSerializer builds, so a new subclass needs entries in
 * both places.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    #region Parameter Types
    [Serializable]
    public class CompositeParameterComponentType
    {
        /// <summary>
        /// The element name picks the concrete type: list, range or binary. Composite and log
        /// parameters cannot appear as a component item.
        /// </summary>
        [XmlElement("list", typeof(ListParameterType))]
        [XmlElement("range", typeof(RangeParameterType))]
        [XmlElement("binary", typeof(BinaryParameterType))]
        public ParameterType Item { get; set; }

        /// <summary>
        /// With no XmlAttribute and no declared default, BitShift and BitWidth are always written
        /// as child elements, zero included.
        /// </summary>
        public int BitShift { get; set; }

        public int BitWidth { get; set; }
    }

    [Serializable]
    public class ListParameterType : ParameterType
    {
        /// <summary>
        /// Each option is written as a repeated options element directly under the list parameter,
        /// with no wrapping array element.
        /// </summary>
        [XmlElement("options")]
        public ListOptionType[] Options { get; set; }
        public string DefaultValue { get; set; } = string.Empty;
    }

    [Serializable]
    [DebuggerDisplay("{OptionValue} - {OptionText.Value}")]
    public class ListOptionType
    {
        /// <summary>
        /// Each Text entry becomes its own OptionText element, so one option can carry several
        /// texts.
        /// </summary>
        [XmlElement("OptionText", typeof(Text))]
        public List<Text> OptionText { get; set; } = new List<Text>();
        public string Condition { get; set; }

        [XmlAttribute]
        public int OptionValue { get; set; }
    }

    /// <summary>
    /// XmlInclude lets XmlSerializer accept the five subclasses wherever a ParameterType is
    /// declared. Where no element name already identifies the subclass, it is marked with an
    /// xsi:type attribute.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{ParameterNumber}-{SubIndex} - {ShortDescription.Value} ({ParameterUseId})")]
    [XmlInclude(typeof(CompositeParameterType))]
    [XmlInclude(typeof(ListParameterType))]
    [XmlInclude(typeof(LogParameterType))]
    [XmlInclude(typeof(RangeParameterType))]
    [XmlInclude(typeof(BinaryParameterType))]
    public class ParameterType
    {
        /// <summary>
        /// Lua set of functions that can provide display behaviour beyond the scope of max, min and resolution
        /// </summary>
        public DisplayFormula CustomDisplayFormula { get; set; }
        public string OnValueChangedAction { get; set; } = string.Empty;

        /// <summary>
        /// Some parameter classifications do not use unique URAT IDs, e.g. Page 3 diagnostics.
        /// They use group parameter, subindex. If this PUID is specified, the group/param/subindex are ignored.
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int PUIDSubIndex { get; set; }
        [XmlElement("ShortDescription", typeof(Text))]
        public List<Text> ShortDescription { get; set; } = new List<Text>();
        public DisplayFormatSpecification FormatDisplay { get; set; }
        [XmlElement("LongDescription", typeof(Text))]
        public List<Text> LongDescription { get; set; } = new List<Text>();
        [XmlElement("ParameterLockedDescription", typeof(Text))]
        public List<Text> ParameterLockedDescription { get; set; } = new List<Text>();
        /// <summary>
        /// -1 marks a parameter with no number; it is omitted from XML and is what an element
        /// without the attribute reads back as.
        /// </summary>
        [DefaultValue(-1)]
        [XmlAttribute]
        public int ParameterNumber { get; set; } = -1;
        [DefaultValue(0)]
        [XmlAttribute]
        public int SubIndex { get; set; }
        [DefaultValue(false)]
        [XmlAttribute]
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// True if the ParameterUseId attribute is not a blank string
        /// </summary>
        [XmlIgnore]
        public bool ParameterUseIdSpecified => !string.IsNullOrEmpty(ParameterUseId);
        /// <summary>
        /// int.MaxValue is both the starting value and the declared default, so it is never written
        /// and is read back when the attribute is absent.
        /// </summary>
        [DefaultValue(int.MaxValue)]
        [XmlAttribute]
        public int PUID { get; set; } = Int32.MaxValue;
        [DefaultValue(AllowedEditModes.AllModes)]
        [XmlAttribute]
        public AllowedEditModes AllowedEditModes { get; set; }
        /// <summary>
        /// No starting value is set, so DisplayFormat and DataType stay null when the attribute is
        /// absent, and a null value is not written.
        /// </summary>
        [XmlAttribute]
        public string DisplayFormat { get; set; }
        [XmlAttribute]
        public string DataType { get; set; }
        [DefaultValue("")]
        [XmlAttribute]
        public string ParameterNumberDisplay { get; set; } = string.Empty;
        /// <summary>
        /// Held as text rather than bool, so whatever string the XML gives is kept as is. "true" is
        /// omitted when written.
        /// </summary>
        [DefaultValue("true")]
        [XmlAttribute]
        public string IsVisible { get; set; } = "true";
        /// <summary>
        /// A bool indicating whether this parameter contains visibility level and mechanism to restore visibility
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool IsVisibilityCodeDefinition { get; set; }
        [DefaultValue("")]
        [XmlAttribute]
        public string ParameterUseId { get; set; } = string.Empty;
        /// <summary>
        /// None is omitted from XML, so only other monitor modes appear as an attribute.
        /// </summary>
        [DefaultValue(DefaultMonitorMode.None)]
        [XmlAttribute]
        public DefaultMonitorMode MonitorMode { get; set; }
    }

    [Serializable]
    public class DisplayFormatSpecification
    {
        public string FormatString { get; set; } = string.Empty;
        public DisplayFormatLookup Lookup { get; set; }
        /// <summary>
        /// Each specifier is written as a separate Specifier element with no wrapping element.
        /// </summary>
        [XmlElement("Specifier")]
        public string[] Specifier { get; set; }
    }

    [Serializable]
    public class DisplayFormatLookup
    {
        /// <summary>
        /// With no XmlArrayItem name, the entries are wrapped in a LookupEntry element, and each
        /// item is named DisplayFormatLookupEntry.
        /// </summary>
        public DisplayFormatLookupEntry[] LookupEntry { get; set; }
    }

    [Serializable]
    public class DisplayFormatLookupEntry
    {
        [XmlAttribute]
        public int Key { get; set; } 
        [XmlAttribute]
        public string Text { get; set; } = string.Empty;
    }

    [Serializable]
    public class CompositeParameterType : ParameterType
    {
        /// <summary>
        /// Components appear as repeated Components elements directly under the composite, each
        /// holding one list, range or binary item.
        /// </summary>
        [XmlElement]
        public CompositeParameterComponentType[] Components { get; set; }
    }

    [Serializable]
    public class LogParameterType : ParameterType
    {
        public int Multiplier { get; set; }
        /// <summary>
        /// 1, 10 or 100
        /// </summary>
        [DefaultValue("0")]
        public string InternalResolution { get; set; } = "0";
        public string DisplayResolution { get; set; } = string.Empty;
        /// <summary>
        /// Here DisplayDivisor is an int that starts at 1, while RangeParameterType keeps the same
        /// setting as text.
        /// </summary>
        [DefaultValue(1)]
        public int DisplayDivisor { get; set; } = 1;
        /// <summary>
        /// A single max:min
        /// </summary>
        public string ValidRanges { get; set; } = string.Empty;
        public string DefaultValue { get; set; } = string.Empty;
        public int NumberOfSubParameters { get; set; }
        public string Units { get; set; } = string.Empty;
    }

    [Serializable]
    public class RangeParameterType : ParameterType
    {
        public string ValidRanges { get; set; } = string.Empty;
        public string Multiplier { get; set; } = "1";
        /// <summary>
        /// A scaling factor for the value sent to the drive
        /// </summary>
        [DefaultValue("0")]
        public string InternalResolution { get; set; } = "0";
        public string DisplayResolution { get; set; } = string.Empty;
        [DefaultValue("1")]
        public string DisplayDivisor { get; set; } = "1";
        public string DefaultValue { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;
        /// <summary>
        /// The type-and-string form of DefaultValue is needed because a decimal cannot be passed
        /// directly as an attribute argument; an Offset of 0 is not written.
        /// </summary>
        [DefaultValue(typeof(decimal), "0")]
        public decimal Offset { get; set; }
        /// <summary>
        /// With no DefaultValue, this flag and IsSigned are always written as elements, even when
        /// false.
        /// </summary>
        public bool ShowAutoOnLowerMinimum { get; set; } = false;
        public bool IsSigned { get; set; }
    }

    [Serializable]
    public class BinaryParameterType : ParameterType
    {
        public string ValidRanges { get; set; } = string.Empty;
        public string DefaultValue { get; set; } = string.Empty;
        /// <summary>
        /// With no XmlElement or XmlArrayItem, the list is wrapped in an Allocation element holding
        /// ParameterBitAllocation items, each with a Bit attribute and Caption elements.
        /// </summary>
        public List<ParameterBitAllocation> Allocation { get; set; } = new List<ParameterBitAllocation>();
    }

    [Serializable]
    public class ParameterBitAllocation
    {
        [XmlAttribute]
        public int Bit { get; set; }
        [XmlElement("Caption", typeof(Text))]
        public List<Text> Caption { get; set; } = new List<Text>();
    }
    #endregion
}
