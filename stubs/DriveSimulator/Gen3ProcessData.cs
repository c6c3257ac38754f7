// Stand-in for a drive: the Gen3 Ethernet module's process data, parameters of the drive mapped to the module and read as a stream.
namespace DriveSimulator;

public sealed partial class Gen3Drive
{
    public const string ProcessDataConfigPath = "/enet/processDataCfg.bin", ProcessDataPath = "/enet/processData.bin";
    readonly List<(int Group, int Parameter)> _processData = [];

    /// <summary>Maps parameters to the module's process data: its config file names them, and each read of its data file gives their present values.</summary>
    public void MapProcessData(params (int Group, int Parameter)[] parameters)
    {
        _processData.AddRange(parameters);
        Files[ProcessDataConfigPath] = [.. _processData.SelectMany((p, i) => (byte[])[.. Be16(i + 1), 0, 0, .. Be16(6), 1, .. Be16(((p.Group + 10) << 8) | p.Parameter), .. Be16(1), Wire.ValueOk])];
        Files[ProcessDataPath] = [];
    }

    /// <summary>A snapshot of the process data: module uid, sub-index 0, length, status, type and value of each mapped parameter.</summary>
    byte[] ProcessDataSnapshot()
    {
        UpdateLiveValues();
        return [.. _processData.SelectMany((p, i) => (byte[])[.. Be16(i + 1), 0, 0, .. Be16(6), Wire.ValueOk, Wire.Int32, .. Be32(Parameters[(p.Group, p.Parameter, 0)].Value)])];
    }
}
