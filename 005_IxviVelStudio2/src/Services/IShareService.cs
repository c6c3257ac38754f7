/*
 * Shares an image stream, one file or several files asynchronously; IsSupported reports whether
 * sharing is available.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace IxviVelStudio2.Services;

public interface IShareService
{
    Task ShareImageAsync(Stream image);

    Task ShareFileAsync(string filePath);

    Task ShareFilesAsync(IEnumerable<string> filePaths);

    bool IsSupported { get ; }
}
