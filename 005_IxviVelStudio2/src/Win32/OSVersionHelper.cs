using System.Runtime.InteropServices;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.Win32;

/// <summary>
/// Reads the Windows version from RtlGetVersion, which is not affected by the compatibility
/// shims that make GetVersionEx report an older version, and the memory from
/// GlobalMemoryStatusEx. RAM figures are in GB.
/// </summary>
public class OSVersionHelper : IOSVersionHelper
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OSVERSIONINFOEX
    {
        public int OSVersionInfoSize;
        public int MajorVersion;
        public int MinorVersion;
        public int BuildNumber;
        public int PlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CSDVersion;
        public ushort ServicePackMajor;
        public ushort ServicePackMinor;
        public SuiteMask SuiteMask;
        public ProductType ProductType;
        public byte Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MEMORYSTATUSEX
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    [DllImport("ntdll.dll", CharSet = CharSet.Unicode)]
    private static extern NTSTATUS RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

    private readonly OSVERSIONINFOEX _info;

    public OSVersionHelper()
    {
        _info = new OSVERSIONINFOEX { OSVersionInfoSize = Marshal.SizeOf<OSVERSIONINFOEX>() };
        if (RtlGetVersion(ref _info) != NTSTATUS.STATUS_SUCCESS)
        {
            var v = Environment.OSVersion.Version;
            _info.MajorVersion = v.Major;
            _info.MinorVersion = v.Minor;
            _info.BuildNumber = v.Build;
            _info.ProductType = ProductType.Workstation;
        }
    }

    public string Caption => RuntimeInformation.OSDescription;

    public Version Version => new(MajorVersion, MinorVersion, BuildNumber);

    public int MajorVersion => _info.MajorVersion;

    public int MinorVersion => _info.MinorVersion;

    public int BuildNumber => _info.BuildNumber;

    public bool IsWorkstation => _info.ProductType == ProductType.Workstation;

    public bool IsServer => !IsWorkstation;

    public bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

    public WindowsVersion OperatingSystem => (MajorVersion, MinorVersion) switch
    {
        (5, 0) => WindowsVersion.Windows2000,
        (5, 1) => WindowsVersion.WindowsXP,
        (5, 2) when _info.SuiteMask.HasFlag(SuiteMask.VER_SUITE_WH_SERVER) => WindowsVersion.WindowsHomeServer,
        (5, 2) => IsWorkstation ? WindowsVersion.WindowsXPProx64 : WindowsVersion.WindowsServer2003,
        (6, 0) => IsWorkstation ? WindowsVersion.WindowsVista : WindowsVersion.WindowsServer2008,
        (6, 1) => IsWorkstation ? WindowsVersion.Windows7 : WindowsVersion.WindowsServer2008R2,
        (6, 2) => IsWorkstation ? WindowsVersion.Windows8 : WindowsVersion.WindowsServer2012,
        (6, 3) => IsWorkstation ? WindowsVersion.Windows81 : WindowsVersion.WindowsServer2012R2,
        (10, 0) when IsWorkstation => BuildNumber >= 22000 ? WindowsVersion.Windows11 : WindowsVersion.Windows10,
        (10, 0) => BuildNumber >= 20348 ? WindowsVersion.WindowsServer2022
            : BuildNumber >= 17763 ? WindowsVersion.WindowsServer2019 : WindowsVersion.WindowsServer2016,
        _ when MajorVersion > 10 => WindowsVersion.WindowsNew,
        _ => WindowsVersion.Unknown
    };

    public decimal TotalRam => ToGb(ReadMemory().TotalPhys);

    public decimal RamUsage
    {
        get
        {
            var m = ReadMemory();
            return ToGb(m.TotalPhys - m.AvailPhys);
        }
    }

    private static MEMORYSTATUSEX ReadMemory()
    {
        var m = new MEMORYSTATUSEX { Length = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
        GlobalMemoryStatusEx(ref m);
        return m;
    }

    private static decimal ToGb(ulong bytes) => Math.Round(bytes / (1024m * 1024m * 1024m), 2);
}
