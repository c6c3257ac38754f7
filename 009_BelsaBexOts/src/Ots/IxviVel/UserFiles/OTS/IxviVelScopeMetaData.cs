using System.Collections.Generic;
using System.Xml.Serialization;
using BelsaBex.Ots.IxviVel.DriveFiles;

namespace BelsaBex.Ots.IxviVel.UserFiles.OTS
{
    /// <summary>
    /// The trace settings of a drive's scope channels, kept in the drive so that every program
    /// reading its scope shows them the same way.
    /// </summary>
    [XmlRoot("ScopeMetaData")]
    public class IxviVelScopeMetaData : IDriveFile
    {
        public static string DrivePath => "/user/scopemeta.xml";

        [XmlElement("Channel")]
        public List<ChannelMetaData> Data { get; set; } = new List<ChannelMetaData>();
    }
}
