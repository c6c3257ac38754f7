// Stand-in for a drive: the Gen3 Ethernet module's process data, parameters of the drive mapped to the module and read as a stream.
namespace DriveSimulator;

public sealed partial class Gen3Drive
{
    public const string ProcessDataConfigPath = "/enet/processDataCfg.bin", ProcessDataPath = "/enet/processData.bin";
    readonly List<(int Group, int Parameter)> _processData = [];

    /// <summary>Maps parameters to the module's process data: its config file names them (by unique id, 100 × group + parameter) with their information as it stands, and each read of its data file gives their present values.</summary>
    public void MapProcessData(params (int Group, int Parameter)[] parameters)
    {
        _processData.AddRange(parameters);
        Files[ProcessDataConfigPath] = [.. _processData.SelectMany((p, i) => (byte[])[.. Be16(i + 1), 0, 0, .. Be16(5 + InfoLength), 3, .. Be16(p.Group * 100 + p.Parameter), .. Be16(InfoLength), .. Info((p.Group, p.Parameter, 0))])];
        Files[ProcessDataPath] = [];
    }

    const int InfoLength = 30;

    /// <summary>A parameter's status and information: unique id, flags, precision, display format, units, sub-parameters, type, then minimum, maximum, defaults and value.</summary>
    byte[] Info((int Group, int Parameter, int Sub) key)
    {
        var p = Parameters[key];
        return [Wire.ValueOk, .. Be16(key.Group * 100 + key.Parameter), .. Be16(p.ReadOnly ? 1 : 0), (byte)p.Precision, 0, (byte)p.Units, 0, Wire.Int32,
            .. Be32(p.Min), .. Be32(p.Max), .. Be32(p.FactoryDefault), .. Be32(p.UserDefault), .. Be32(p.Value)];
    }

    /// <summary>A snapshot of the process data: module uid, sub-index 0, length, status, type and value of each mapped parameter.</summary>
    byte[] ProcessDataSnapshot()
    {
        UpdateLiveValues();
        return [.. _processData.SelectMany((p, i) => (byte[])[.. Be16(i + 1), 0, 0, .. Be16(6), Wire.ValueOk, Wire.Int32, .. Be32(Parameters[(p.Group, p.Parameter, 0)].Value)])];
    }
}
