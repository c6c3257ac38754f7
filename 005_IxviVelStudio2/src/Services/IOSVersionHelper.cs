/*
 * Reports on the operating system: its caption, its version and the parts of that version,
 * workstation or server, a 64-bit flag, a WindowsVersion value, and total and used RAM as
 * decimals.
 */
using IxviVelStudio2.Win32;

namespace IxviVelStudio2.Services;

public interface IOSVersionHelper
{
    string Caption { get ; }

    Version Version { get ; }

    int MajorVersion { get ; }

    int MinorVersion { get ; }

    int BuildNumber { get ; }

    bool IsWorkstation { get ; }

    bool IsServer { get ; }

    bool Is64BitOperatingSystem { get ; }

    WindowsVersion OperatingSystem { get ; }

    decimal TotalRam { get ; }

    decimal RamUsage { get ; }
}
