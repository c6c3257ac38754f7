/*
 * Names known Windows releases for IOSVersionHelper.OperatingSystem, with Unknown at zero and
 * WindowsNew as the last value.
 */
namespace IxviVelStudio2.Win32;

public enum WindowsVersion
{
    Unknown,
    Windows2000,
    WindowsXP,
    WindowsXPProx64,
    WindowsHomeServer,
    WindowsServer2003,
    WindowsServer2003R2,
    WindowsVista,
    WindowsServer2008,
    WindowsServer2008R2,
    Windows7,
    WindowsServer2012,
    Windows8,
    Windows81,
    WindowsServer2012R2,
    WindowsServer2016,
    WindowsServer2019,
    Windows10,
    Windows11,
    WindowsServer2022,
    WindowsNew,
}
