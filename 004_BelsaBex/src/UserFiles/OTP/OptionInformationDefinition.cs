/*
 * Describes an option type for XML: a type name attribute, its database version, trip codes
 * written as tripCode elements, and a list of device images.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class OptionInformationDefinition
    {
        [XmlAttribute]
        public string TypeName { get; set; } = string.Empty;
        /// <summary>
        /// For each databse that lists this drive
        /// </summary>
        public IdlVersionXml DatabaseVersion { get; set; }
        [XmlArrayItem("tripCode", IsNullable = false)]
        public Trip[] TripCodes { get; set; }
        public List<DeviceImage> Images { get; set; } = new List<DeviceImage>();
    }
}
