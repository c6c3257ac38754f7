// Stand-in for the FTDI driver wrapper (BelsaBex.FTDI): it answers as a machine without the FTDI driver does, with no devices.
namespace BelsaBex.FTDI;

public enum FT_STATUS
{
    FT_OK,
    FT_DEVICE_NOT_FOUND,
    FT_DEVICE_NOT_OPENED
}

public enum FT_DEVICE
{
    FT_DEVICE_UNKNOWN
}

public class FT_EXCEPTION(string message) : Exception(message);

/// <summary>An FTDI device found by a scan: its place in the driver's list.</summary>
public readonly record struct FtdiDevice(uint Index, string Description);

/// <summary>One entry of the driver's device list.</summary>
public class FT_DEVICE_INFO_NODE
{
    public FT_DEVICE Type { get; set; }

    public string Description { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public FtdiDevice ToDevice(uint index) => new(index, Description);
}

/// <summary>
/// With no driver there are no devices: the count is zero, the list stays empty, opening any index
/// throws and every call on the unopened device reports it as not opened.
/// </summary>
public class FTDIDriver
{
    public uint GetNumberOfDevices() => 0;

    public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist) => FT_STATUS.FT_OK;

    public FT_STATUS OpenByIndex(uint index) => throw new FT_EXCEPTION($"No FTDI device at index {index}: the FTDI driver is not installed.");

    public FT_STATUS GetCOMPort(out string comPortName)
    {
        comPortName = string.Empty;
        return FT_STATUS.FT_DEVICE_NOT_OPENED;
    }

    public FT_STATUS GetDeviceType(ref FT_DEVICE deviceType) => FT_STATUS.FT_DEVICE_NOT_OPENED;

    public FT_STATUS GetDeviceID(ref uint deviceId) => FT_STATUS.FT_DEVICE_NOT_OPENED;

    public FT_STATUS GetSerialNumber(out string serialNumber)
    {
        serialNumber = string.Empty;
        return FT_STATUS.FT_DEVICE_NOT_OPENED;
    }

    public FT_STATUS SetLatencyTimer(byte latency) => FT_STATUS.FT_DEVICE_NOT_OPENED;

    public FT_STATUS Close() => FT_STATUS.FT_OK;
}
