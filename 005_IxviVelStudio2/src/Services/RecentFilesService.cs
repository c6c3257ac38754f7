using IxviVelStudio2.Extensions;
using IxviVelStudio2.Properties;
using IxviVelStudio2.Resources.Branding;
using BelsaBex.Ots.Models;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using System.Linq;

namespace IxviVelStudio2.Services;

/// <summary>
/// Manages the list of recently opened and saved MD files
/// </summary>
public class RecentFilesService : IRecentFilesService
{
    /// <summary>
    /// Gets or sets the maximum of recent files.
    /// </summary>
    public int MaxNumberOfSavedFiles
    {
        // Persisted in user settings and saved as soon as it is set. Lowering it does not trim the
        // list until the next add or construction.
        get => Settings.Default.MaxNumberOfSavedFiles;
        set
        {
            Settings.Default.MaxNumberOfSavedFiles = value;
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is history enabled.
    /// </summary>
    public bool IsHistoryEnabled => MaxNumberOfSavedFiles > 0;

    public RecentFilesService()
    {
        // The settings collection can be null when nothing was stored yet. It must exist before
        // the trim below reads its Count.
        if (Settings.Default.RecentFiles == null)
            Settings.Default.RecentFiles = [];

        // Applies a limit that may have been lowered since the list was saved. A limit of 0
        // empties the list.
        UpdateRecentFilesListToMax();
    }

    /// <summary>
    /// Clears the list of recent files.
    /// </summary>
    public void ClearFiles()
    {
        Settings.Default.RecentFiles?.Clear();
        Settings.Default.Save();
    }

    /// <summary>
    /// Adds a file to the list of recent files.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    public void AddFile(string filePath)
    {
        // Blank and whitespace-only paths are ignored without touching the stored list.
        if (string.IsNullOrEmpty(filePath))
            return;

        if (string.IsNullOrWhiteSpace(filePath))
            return;

        // Only paths ending in a known extension are kept, so other files never enter the history.
        if (!CanAddToRecentFiles(filePath))
            return;

        Settings.Default.RecentFiles ??= [];

        // A path already in the list is removed and re-added at the end, so it becomes the newest
        // entry instead of a duplicate.
        if (Settings.Default.RecentFiles.Contains(filePath))
            RemoveFile(filePath);

        // The list is ordered oldest first, with the newest entry last. GetFiles reverses it for
        // display.
        Settings.Default.RecentFiles.Add(filePath);

        UpdateRecentFilesListToMax();
    }

    private void UpdateRecentFilesListToMax()
    {
        // Drops the oldest entries from the front. With a limit of 10 and 11 entries, only index 0
        // is removed.
        while (Settings.Default.RecentFiles.Count > MaxNumberOfSavedFiles)
        {
            Settings.Default.RecentFiles.RemoveAt(0);
        }

        Settings.Default.Save();
    }

    private bool CanAddToRecentFiles(string filepath)
    {
        foreach (var extension in FileExtensionStringsExtensions.GetAvailableExtensions())
        {
            // The dot is prepended so that extension "par" matches "a.par" but not "apar".
            // EndsWith with a string argument compares case-sensitively.
            if (filepath.EndsWith(@"." + extension))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the description for each type of file
    /// </summary>
    /// <param name="extension">The file extension.</param>
    /// <returns>the detail of what the MD file stores.</returns>
    public string GetDescription(string extension)
    {
        switch (GetType(extension))
        {
            case FileType.Parameter:
                return FileExtensionStrings.ParameterDesc;
            case FileType.Scope:
                return FileExtensionStrings.ScopePlotDesc;
            case FileType.LegacyParameter:
                return FileExtensionStrings.LegacyParameterDesc;
            case FileType.LegacyScope:
                return FileExtensionStrings.LegacyScopeDesc;
            default:
                return AppStrings.UnknownFileType;
        }
    }

    /// <summary>
    /// Gets the type of file.
    /// </summary>
    /// <param name="extension">The file extension.</param>
    /// <returns><see cref="FileType"/></returns>
    public FileType GetType(string extension)
    {
        // This is a substring test, and the order decides ties. An input containing both the scope
        // and parameter extensions is reported as Scope.
        if (extension.Contains(FileExtensionStrings.ScopePlotExtension))
            return FileType.Scope;
        if (extension.Contains(FileExtensionStrings.ParameterExtension))
            return FileType.Parameter;
        // Contains with an empty value is true for every input. The blank check keeps an unset
        // legacy extension from classifying everything as legacy.
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension) &&
            extension.Contains(FileExtensionStrings.LegacyParameterExtension))
            return FileType.LegacyParameter;
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension) &&
            extension.Contains(FileExtensionStrings.LegacyScopeExtension))
            return FileType.LegacyScope;

        return FileType.Unknown;
    }

    /// <summary>
    /// Removes the file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    public void RemoveFile(string filePath)
    {
        if (Settings.Default.RecentFiles == null)
            return;

        Settings.Default.RecentFiles.Remove(filePath);
        Settings.Default.Save();
    }

    /// <summary>
    /// Gets the files, with an optional filter.
    /// </summary>
    /// <param name="filter">A particular string to search for in the file name or path</param>
    /// <returns>a list of strings</returns>
    public string[] GetFiles(string filter = null)
    {
        if (Settings.Default.RecentFiles == null)
            return [];

        var count = Settings.Default.RecentFiles.Count;

        if (count < 1)
            return [];

        // Copies into a new array, so callers cannot change the stored settings collection through
        // the result.
        var array = new string[count];
        Settings.Default.RecentFiles.CopyTo(array, 0);
        // Newest first.
        array = [.. array.Reverse()];

        if (string.IsNullOrEmpty(filter))
            return array;

        // Case-sensitive substring match against the whole path. A null or empty filter returns
        // every entry.
        return array.Where(file => file.Contains(filter)).ToArray();
    }
}
