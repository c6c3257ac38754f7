/*
 * A project of drives. It holds a file name and path, an online mode with a change event, and an
 * observable Drives list with added and removed events. It can scan for and add drives, take them
 * online or offline, and import scope and parameter files in both current and legacy forms.
 * Closing is asynchronous and returns a bool.
 */
using System.Collections.ObjectModel;
using System.IO;
using BelsaBex.Ots.Devices;
using BelsaBex.UserFiles.OTP;

namespace IxviVelStudio2.Project;

public interface IDriveProject
{
    string FileName { get ; set ; }

    string Path { get ; set ; }

    OnlineMode OnlineMode { get ; }

    ObservableCollection<IDriveView> Drives { get ; }

    DateTime LastSavedDateTime { get ; }

    DateTime CreationDateTime { get ; set ; }

    event EventHandler<OnlineModeChangedEventArgs> ProjectOnlineModeChanged;

    void ScanForDrives();

    void AddNewDrives(IEnumerable<IDrive> drives);

    void AddNewDrive(IDrive drive);

    void AddVirtualDrive();

    void Remove(IDriveView driveView);

    /// <summary>
    /// The driveId parameter defaults to an empty string, so callers may omit it; GoOffline has the
    /// same default.
    /// </summary>
    Task GoOnline(string driveId = "");

    Task GoOffline(string driveId = "");

    Task AddScopeFileToProjectAsync(string filePath);

    Task AddParameterFileToProjectAsync(string filePath);

    Task AddLegacyScopeFileToProjectAsync(string filePath);

    Task AddLegacyParameterFileToProjectAsync(string filePath);

    Task AddFileToProjectAsync(string filePath);

    IDriveView GetDriveFromFile(string filePath);

    void OpenOverview();

    void UpdateLanguage(string languageCode);

    event EventHandler<DriveAddedEventArgs> DriveAdded;

    event EventHandler<DriveRemovedEventArgs> DriveRemoved;

    Task<bool> CloseAsync();
}
