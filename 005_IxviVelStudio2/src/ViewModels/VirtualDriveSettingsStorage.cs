/*
 * Settings for a virtual drive, stored as an XML file under the root element VirtualDriveSettings.
 */
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using System.IO;
using System.Xml.Serialization;

namespace IxviVelStudio2.ViewModels;

[XmlRoot("VirtualDriveSettings")]
[System.Serializable]
public class VirtualDriveSettingsStorage
{
    /// <summary>
    /// The path is rebuilt from the user settings directory on each access.
    /// </summary>
    public static string FileName => Path.Combine(OptiToolDirectories.UserSettingsPath, "VirtualDriveSettings.xml");

    public Rating Rating { get; set; }

    public string? Name { get; set; }

    public string? Type { get; set; }

    public IdlVersionXml? Version { get; set; }
}
