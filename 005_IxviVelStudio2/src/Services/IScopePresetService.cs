using BelsaBex.UserFiles.OTP;

namespace IxviVelStudio2.Services;

/// <summary>
/// Unified access to all scope presets, whether built-in ('factory') or user.
/// </summary>
public interface IScopePresetService
{
    /// <summary>
    /// Gets the scope configuration settings files that are specific to the drive type,
    /// or are not specific to a certain drive type (i.e., Any, DC Drive, AC Drive).
    /// </summary>
    /// <param name="id">The drive type ID.</param>
    /// <returns>configs.</returns>
    public IEnumerable<ScopeConfigSettingsFile> GetScopeConfigSettingsFiles(ushort id);

    /// <summary>
    /// Added configs are returned by GetScopeConfigSettingsFiles alongside the built-in ones.
    /// </summary>
    public void AddUserConfig(ScopeConfigSettingsFile config);
}
