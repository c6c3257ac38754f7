/*
 * Lists monitor variables for XML, each written as a MonitorVariable element. Every setting of a
 * variable is an attribute: a Uid with its IsUsingUid flag, a group, parameter and sub-index, and
 * flags for user configuration and enabling.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class MonitorDefinition
    {
        [XmlArrayItem("MonitorVariable", IsNullable = false)]
        public List<MonitorVariable> MonitorVariables { get; set; } = new List<MonitorVariable>();
    }

    [Serializable]
    public class MonitorVariable
    {
        [XmlAttribute]
        public bool IsUsingUid { get; set; }
        [XmlAttribute]
        public int Uid { get; set; }
        [XmlAttribute]
        public int Group { get; set; }
        [XmlAttribute]
        public int Parameter { get; set; }
        [XmlAttribute]
        public int SubIndex { get; set; }
        [XmlAttribute]
        public bool IsUserConfigurable { get; set; }
        [XmlAttribute]
        public bool IsEnabled { get; set; }
    }
}
