/*
 * Forms the XML root of one option definition file. It holds an id code, written as the IdCode hex
 * attribute, a file version attribute, parameter groups, option information and include files. The
 * hex text is parsed by GetUshortFromString on read, so an invalid IdCode attribute throws during
 * deserialization. FilePath is never serialized.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    /// <summary>
    /// A template option definition
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class OptionDefinition
    {
        /// <summary>
        /// Refers to an idcode in the options databases directory
        /// </summary>
        [XmlIgnore]
        public ushort IdCode { get; set; }
        [XmlAttribute("IdCode")]
        public string IdCodeHex { get => OptiDriveDefinitionFunctions.GetHexString(IdCode, 4); set => IdCode = OptiDriveDefinitionFunctions.GetUshortFromString(value); }
        [XmlAttribute]
        public uint FileVersion { get; set; }
        public ParameterDefinition ParameterDefinition { get; set; }
        public OptionInformationDefinition OptionInformation { get; set; }
        public List<Include> Includes { get; set; } = new List<Include>();
        [XmlIgnore]
        public string FilePath { get; set; } = string.Empty;
    }
}
