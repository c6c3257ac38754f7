/*
 * Exports a drive's parameters to a named file asynchronously; note bytes and a start directory
 * are optional.
 */
using BelsaBex.Ots.Devices;
using System.Threading.Tasks;

namespace IxviVelStudio2.Services;

public interface IParameterExporter
{
    System.Threading.Tasks.Task ExportAsync(
        IDrive drive,
        string fileName,
        bool isComparingToUserDefault,
        byte[] noteBytes = null,
        string initialDirectory = null);
}
