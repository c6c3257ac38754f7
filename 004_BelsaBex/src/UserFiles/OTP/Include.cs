/*
 * Names one file to include; the File element is omitted from XML while it is empty.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class Include
    {
        [DefaultValue("")]
        public string File { get; set; } = "";
    }
}
