/*
 * Gathers scope configuration presets for one drive ID from two places: a per-ID subfolder named
 * by the ID as four uppercase hex digits, and the user presets folder. From both, only files the
 * file service can open and whose DriveIdCode equals the ID are kept, with per-ID presets listed
 * first. User configs are saved into the user folder, and a numeric suffix is appended so an
 * existing file is never overwritten.
 */
using System.Collections.Generic;
using System.IO;
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.ViewModels;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.Services
{
    /// <summary>
    /// Manages a system of collecting and injecting preset scope configs for a given drive make
    /// </summary>
    public class ScopePresetService : IScopePresetService
    {
        /// <summary>
        /// Used both to parse preset files and to write user configs.
        /// </summary>
        private readonly IFileService _fileService;

        /// <summary>
        /// Construct service for managing drive-specific scope configurations
        /// </summary>
        /// <param name="fileService"></param>
        public ScopePresetService(IFileService fileService)
        {
            _fileService = fileService;
        }

        /// <inheritdoc />
        public IEnumerable<ScopeConfigSettingsFile> GetScopeConfigSettingsFiles(ushort id)
        {
            // Check device specific scope preset instances
            var dir = Path.Combine(OptiToolDirectories.ScopePresetsPath, $"{id:X4}");

            var targettedList = new List<ScopeConfigSettingsFile>();
            // The per-ID folder is optional; for id 0x1A2 it is the subfolder "01A2".
            if (Directory.Exists(dir))
            {
                // Only files carrying the scope settings extension are read from the per-ID
                // folder.
                var paths = Directory.GetFiles(dir, "*."+FileExtensionStrings.ScopeSettingsExtension);
                foreach (var path in paths)
                {
                    AddValidSettingToList(id, path, targettedList);
                }
            }

            // Check User Scope path for settings

            var userPresets = Directory.GetFiles(OptiToolDirectories.UserScopePresets);
            // Every file in the user folder is tried regardless of extension. Files the service
            // cannot open, or that belong to another drive, are dropped by AddValidSettingToList.
            foreach (var preset in userPresets)
            {
                AddValidSettingToList(id, preset, targettedList);
            }

            return targettedList;
        }

        /// <summary>
        /// Appends the parsed file only when it opened and its DriveIdCode matches id.
        /// </summary>
        private void AddValidSettingToList(ushort id, string presetPath, List<ScopeConfigSettingsFile> configs)
        {
            var scopeSettingsFile = _fileService.OpenScopeSettingsFileFromPath(presetPath);
            if (scopeSettingsFile == null)
            {
                return;
            }

            if (scopeSettingsFile.DriveIdCode != id)
            {
                return;
            }

            configs.Add(scopeSettingsFile);
        }

        public void AddUserConfig(ScopeConfigSettingsFile config)
        {
            // The first candidate is the bare config name with the extension. If that exists,
            // suffixes 1, 2, … are tried, so with "Preset" and "Preset1" taken, "Preset2" is
            // chosen.
            var path = Path.Combine(OptiToolDirectories.UserScopePresets, $"{config.GetName()}.{FileExtensionStrings.ScopeSettingsExtension}");
            if (File.Exists(path))
            {
                for (var i = 1; i < int.MaxValue; i++)
                {
                    path = Path.Combine(OptiToolDirectories.UserScopePresets, $"{config.GetName()}{i}.{FileExtensionStrings.ScopeSettingsExtension}");
                    if (!File.Exists(path))
                    {
                        break;
                    }
                }
            }

            // FilePath is set before saving so that the file service writes to the chosen unused
            // path.
            config.FilePath = path;
            _fileService.SaveScopeSettingsToPath(config);
        }
    }
}
