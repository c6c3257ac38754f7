/*
 * Capability flags for a branding: which tools are offered and which connection types are
 * supported, plus a legacy key version and a minimum splash-screen delay in milliseconds.
 */
namespace IxviVelStudio2.Resources.Branding;

public interface IBranding
{
    bool SupportsDashBoard { get ; }

    bool SupportsParameterEditing { get ; }

    bool SupportsPlc { get ; }

    bool SupportsScope { get ; }

    bool SupportsChangeNotes { get ; }

    bool SupportsDriveControl { get ; }

    bool SupportsTripInfo { get ; }

    bool SupportsCustomLayout { get ; }

    bool SupportsFirmwareUpdate { get ; }

    bool SupportsBlockDiagrams { get ; }

    /// <summary>
    /// From here the connection flags use the prefix Support rather than Supports.
    /// </summary>
    bool SupportWired { get ; }

    bool SupportEthernet { get ; }

    bool SupportBtClassic { get ; }

    bool SupportBle { get ; }

    bool SupportUsb { get ; }

    bool SupportOptistickClassic { get ; }

    bool SupportOptistickSmart { get ; }

    int LegacyKeyVersion { get ; }

    int MinSplashScreenDelayMs { get; }
}
