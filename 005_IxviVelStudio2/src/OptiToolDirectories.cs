/*
 * Defines the per-user folder layout under local application data and creates it at startup. Every
 * path is recomputed from AppDataFolderPath on each access. Nested properties such as
 * Gen2OptionFirmware therefore build on their parents' computed paths rather than on stored
 * values.
 */
using IxviVelStudio2.Resources.Branding;

namespace IxviVelStudio2;

internal static class OptiToolDirectories
{
    /// <summary>
    /// CreateDirectory also creates missing parents and does nothing for folders that already
    /// exist, so this may run repeatedly and in any order. The Firmware folder itself is created as
    /// a parent of the generation folders.
    /// </summary>
    public static void Initialise()
    {
        Directory.CreateDirectory(LogFolderPath);
        Directory.CreateDirectory(UserSettingsPath);
        Directory.CreateDirectory(ToolsPath);
        Directory.CreateDirectory(DatabasePath);
        Directory.CreateDirectory(ImagesPath);
        Directory.CreateDirectory(FavouritesPath);
        Directory.CreateDirectory(UserDescriptionsPath);
        Directory.CreateDirectory(UserScopePresets);
        Directory.CreateDirectory(ScopePath);
        Directory.CreateDirectory(ScopePresetsPath);
        Directory.CreateDirectory(Gen2DriveFirmware);
        Directory.CreateDirectory(Gen3DriveFirmware);
        Directory.CreateDirectory(Gen2OptionFirmware);
        Directory.CreateDirectory(Gen3OptionFirmware);
    }

    public static string AppDataFolderPath
    {
        get
        {
            var userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Dots become spaces and outer spaces are trimmed, so an app name like "Foo.Bar" gives
            // the folder "Foo Bar".
            var folderName = BrandStrings.AppName.Replace('.', ' ').Trim();
            return Path.Combine(userDirectory, folderName);
        }
    }

    internal static string LogFolderPath => Path.Combine(AppDataFolderPath, "Logs");
    
    internal static string UserSettingsPath => Path.Combine(AppDataFolderPath, "Settings");

    internal static string ScopePath => Path.Combine(AppDataFolderPath, "Scope");

    internal static string ScopePresetsPath => Path.Combine(ScopePath, "Presets");

    internal static string FavouritesPath => Path.Combine(UserSettingsPath, "Favourites");

    internal static string UserDescriptionsPath => Path.Combine(UserSettingsPath, "UserDescriptions");
    internal static string UserScopePresets => Path.Combine(UserSettingsPath, "UserScopePresets");

    internal static string ToolsPath => Path.Combine(AppDataFolderPath, "Tools");
    
    internal static string DatabasePath => Path.Combine(AppDataFolderPath, "Databases");
    
    internal static string ImagesPath => Path.Combine(AppDataFolderPath, "Images");

    internal static string DriveFirmwarePath => Path.Combine(AppDataFolderPath, "Firmware");

    /// <summary>
    /// Each drive generation has its own firmware folder, for example Firmware\2, with its option
    /// firmware in an Options subfolder beneath it.
    /// </summary>
    internal static string Gen2DriveFirmware => Path.Combine(DriveFirmwarePath, "2");
    internal static string Gen3DriveFirmware => Path.Combine(DriveFirmwarePath, "3");
    internal static string Gen2OptionFirmware => Path.Combine(Gen2DriveFirmware, "Options");
    internal static string Gen3OptionFirmware => Path.Combine(Gen3DriveFirmware, "Options");
}
