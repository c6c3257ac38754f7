/*
 * Holds the parameter groups, each serialized as a parameterGroup element inside ParameterSet.
 */
using System;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class ParameterDefinition
    {       
        [XmlArrayItem("parameterGroup", IsNullable = false)]
        public ParamGroup[] ParameterSet { get; set; }
    }
}
