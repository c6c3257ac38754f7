/*
 * Compresses and decompresses byte arrays with GZip in memory. Both methods catch every exception
 * and return an empty array instead, so callers see a failure, including a null argument, only as
 * an empty result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace BelsaBex.FileUtilities
{
    public static class CompressionUtilities
    {
        public static byte[] Compress(byte[] bytesToCompress)
        {
            try
            {
                using (var compressedStream = new MemoryStream(bytesToCompress.Length))
                {
                    using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
                    {
                        zipStream.Write(bytesToCompress, 0, bytesToCompress.Length);
                        // Closing the GZip stream writes its final block and footer, so the bytes
                        // copied next form a complete archive; MemoryStream.ToArray still works
                        // after the stream is closed.
                        zipStream.Close();
                        return compressedStream.ToArray();
                    }
                }
            }
            catch
            {
                return Array.Empty<byte>();
            }
        }
        public static byte[] Decompress(byte[] bytesToDecompress)
        {
            try
            {
                using (var compressedStream = new MemoryStream(bytesToDecompress))
                {
                    using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                    {
                        // Twice the compressed size is only a starting capacity; the stream grows
                        // as needed.
                        using (var resultStream = new MemoryStream(compressedStream.Capacity * 2))
                        {
                            zipStream.CopyTo(resultStream);
                            return resultStream.ToArray();
                        }
                    }
                }
            }
            catch
            {
                return Array.Empty<byte>();
            }
        }
    }
}
