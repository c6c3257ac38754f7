// Stand-in for a drive: the Gen3 drive's firmware programming (I/O, encoder, power stage and Ethernet module images) and its update status.
using System.Text;

namespace DriveSimulator;

/// <summary>
/// Programming: after an image is written to /fw/app (I/O or encoder), /ps/fw (power stage) or
/// /enet/fw.enetfw, /enet/fw.enetres and /protocol/fw.hiff (the Ethernet module's firmware, web pages and fieldbus protocol),
/// the program action checks the image's first line, "model version", against what the drive
/// takes and installs it; the power stage then reports its progress in steps until completed.
/// </summary>
public sealed partial class Gen3Drive
{
    public const string Model = "SIM-G3", EncoderModel = "SIM-ENC", EthernetModel = "SIM-ENET", WebModel = "SIM-WEB", ProtocolModel = "SIM-HIFF";
    public string SoftwareVersion { get; private set; } = "2.10";
    public string PowerstageSoftwareVersion { get; private set; } = "1.00";
    public string EncoderVersion { get; private set; } = "1.00";
    public string EthernetVersion { get; private set; } = "1.00";
    public string WebserverVersion { get; private set; } = "1.00";
    public string ProtocolVersion { get; private set; } = "1.00";

    const byte UpdateOk = 0, UpdateCompleted = 1;
    const sbyte Rebooting = 2, ErrorIncompatible = -2, ErrorNoValidImage = -3;
    const byte FirmwareUpdateStatus = 8;
    int _powerStageDone = -1;
    string? _powerStageImage;

    /// <summary>The program action for device 0 (I/O, encoder, or the Ethernet module's firmware, web pages or protocol) or 1 (power stage); an installed image is used up.</summary>
    sbyte Program(byte device)
    {
        var path = device == 0 ? new[] { "/fw/app", "/enet/fw.enetfw", "/enet/fw.enetres", "/protocol/fw.hiff" }.FirstOrDefault(Files.ContainsKey) : "/ps/fw";
        if (path == null || !Files.Remove(path, out var image)) return ErrorNoValidImage;
        var header = Encoding.ASCII.GetString(image, 0, Math.Max(0, Array.IndexOf(image, (byte)'\n'))).Split(' ');
        if (header.Length != 2) return ErrorNoValidImage;
        switch (path, header[0])
        {
            case ("/fw/app", Model): SoftwareVersion = header[1]; return 0;
            case ("/fw/app", EncoderModel): EncoderVersion = header[1]; return 0;
            case ("/enet/fw.enetfw", EthernetModel): EthernetVersion = header[1]; return Rebooting;
            case ("/enet/fw.enetres", WebModel): WebserverVersion = header[1]; return Rebooting;
            case ("/protocol/fw.hiff", ProtocolModel): ProtocolVersion = header[1]; return Rebooting;
            case ("/ps/fw", Model): _powerStageImage = header[1]; _powerStageDone = 0; return 0;
            default: return ErrorIncompatible;
        }
    }

    /// <summary>Status records; the firmware update status moves a power stage programming on by half each time it is asked.</summary>
    byte[] Status(BeReader r)
    {
        var requests = r.Bytes(r.U8());
        var reply = new List<byte> { (byte)requests.Count(q => q == FirmwareUpdateStatus) };
        if (reply[0] == 0) return [.. reply];
        if (_powerStageDone >= 0 && (_powerStageDone += 50) >= 100)
        {
            PowerstageSoftwareVersion = _powerStageImage!;
            _powerStageDone = -1;
            reply.AddRange([FirmwareUpdateStatus, UpdateCompleted, 100]);
        }
        else reply.AddRange([FirmwareUpdateStatus, UpdateOk, (byte)(_powerStageDone < 0 ? 100 : _powerStageDone)]);
        return [.. reply];
    }
}
