/*
 * Rewinds a stream to its start by setting Position to zero, so the next read or write begins at
 * the first byte.
 */
using System.IO;

namespace BelsaBex.Communications.Extensions;

internal static class StreamExtension
{
    public static void Rewind(this Stream stream)
    {
        stream.Position = 0;
    }
}
