/*
 * Holds one parsed PLC file: its header, a list of message payload byte arrays, and the program
 * bytes.
 */
#nullable disable warnings

namespace BelsaBex.Communications.Firmware.Generation_2;

internal class Gen2PlcDataFile
{
    public Gen2PlcFileHeader Header { get; } = new();

    internal List<byte[]> OptibusMessagePayloadBytes { get; } = new();
    internal byte[] PLCProgramBytes { get; set; } = Array.Empty<byte>();
}
