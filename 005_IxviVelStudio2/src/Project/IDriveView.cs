/*
 * One drive within a project: its id, the IDrive and its launcher, online, offline and removal
 * calls, two default resets and a parameter save.
 */
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;

namespace IxviVelStudio2.Project;

public interface IDriveView
{
    string Id { get ; }

    IDrive Drive { get ; }

    IDriveViewLauncher Launcher { get ; }

    Task GoOnline();

    Task GoOffLine();

    Task RemoveThisDriveFromProject();

    Task<bool> UserDefault();

    Task<bool> FactoryDefault();

    IAsyncRelayCommand WriteNameToDriveCommand { get ; }

    Task<bool> CheckOperationIsAllowed();

    /// <summary>
    /// Only the save path is required; watch list, chart list and change-note bytes are optional
    /// and default to null.
    /// </summary>
    bool SaveParametersToFile(
        string savePath,
        IEnumerable<string>? watchListParameters = null,
        IEnumerable<string>? chartListParameters = null,
        IEnumerable<byte>? changeNotesBytes = null);
}
