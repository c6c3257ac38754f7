/*
 * An immutable description of one firmware file: its path, version, file type and checksum. All
 * four are set once through the constructor and are read-only after that.
 */
using System;
using BelsaBex.Communications.Firmware;

namespace BelsaBex.Communications.DataContainers;

public class FirmwareFileInformation
{
    public FirmwareFileInformation(string filePath, Version versionNumber, FirmwareFileType fileType, string checksum)
    {
        this.FilePath = filePath;
        this.VersionNumber = versionNumber;
        this.FileType = fileType;
        this.Checksum = checksum;
    }

    public string FilePath { get; }

    public Version VersionNumber { get; }

    public FirmwareFileType FileType { get; }

    public string Checksum { get; }
}
