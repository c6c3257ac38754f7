/*
 * Builds a WPF FlowDocument of a drive's parameters, taking a default-comparison flag and note
 * bytes.
 */
using BelsaBex.Ots.Devices;
using System.Windows.Documents;

namespace IxviVelStudio2.Services;

public interface IDocumentCreator
{
    FlowDocument CreateParameterDocumentFromDrive(
        IDrive drive,
        bool isComparingToUserDefault,
        byte[] noteBytes);
}
