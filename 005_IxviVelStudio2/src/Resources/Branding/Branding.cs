namespace IxviVelStudio2.Resources.Branding;

/// <summary>
/// The branding this build ships: every feature and connection type on.
/// </summary>
public class Branding : IBranding
{
    public bool SupportsDashBoard => true;

    public bool SupportsParameterEditing => true;

    public bool SupportsPlc => true;

    public bool SupportsScope => true;

    public bool SupportsChangeNotes => true;

    public bool SupportsDriveControl => true;

    public bool SupportsTripInfo => true;

    public bool SupportsCustomLayout => true;

    public bool SupportsFirmwareUpdate => true;

    public bool SupportsBlockDiagrams => true;

    public bool SupportWired => true;

    public bool SupportEthernet => true;

    public bool SupportBtClassic => true;

    public bool SupportBle => true;

    public bool SupportUsb => true;

    public bool SupportOptistickClassic => true;

    public bool SupportOptistickSmart => true;

    public int LegacyKeyVersion => 1;

    public int MinSplashScreenDelayMs => 2000;
}
