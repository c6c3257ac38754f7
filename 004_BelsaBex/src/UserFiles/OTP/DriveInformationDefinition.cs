/*
 * Groups a database version, trip codes written as tripCode elements, the drive type entries and
 * an OutputPhases attribute. OutputPhases starts at 3 and is left out of XML while it equals 3.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class DriveInformationDefinition
    {
        /// <summary>
        /// For each databse that lists this drive
        /// </summary>
        public IdlVersionXml DatabaseVersion { get; set; }
        [XmlArrayItem("tripCode", IsNullable = false)]
        public Trip[] TripCodes { get; set; }
        [XmlElement]
        public List<DriveInfo> DriveInfos { get; set; } = new List<DriveInfo>();
        [XmlAttribute]
        [DefaultValue(3)]
        public int OutputPhases { get; set; } = 3;
    }
}
