/*
 * Wraps one drive for the project UI: it exposes the drive's menu actions, online/offline
 * switching, factory and user default resets, parameter-file saving and removal from its project.
 * The constructor subscribes to the drive's firmware and communications events and to culture
 * changes, and then attaches the view to a launcher taken from the service provider. Every
 * operation that writes to the drive first passes through CheckOperationIsAllowed, which resolves
 * the write lock. Most drive failures are caught here, logged, and shown to the user as an error
 * dialog instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BelsaBex.UserFiles.OTP;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxviVelStudio2.Project
{
    public partial class DriveView : ObservableObject, IDriveView
    {
        private static readonly ILogger Log = LogFactoryManager.CreateLogger("DriveView");
        /// <summary>
        /// May be null; removing the drive then only takes it offline and closes its launcher
        /// windows, because the removal call is null-conditional.
        /// </summary>
        private readonly IDriveProject _associatedProject;
        private readonly IFileService _fileService;
        private readonly IBranding _branding;
        public readonly IServiceProvider Services;
        private readonly IMessageService _messageService;
        private readonly IDispatcherService _dispatcherService;
        /// <summary>
        /// This collection is cleared and refilled on each culture change, so bound menus see a
        /// Clear followed by a run of Adds rather than edits in place.
        /// </summary>
        public ObservableCollection<ContextAction> ContextActions { get; } = new ObservableCollection<ContextAction>();

        /// <summary>
        /// Every service is resolved with GetRequiredService, so a missing registration throws here
        /// and no view is built.
        /// </summary>
        public DriveView(IServiceProvider services, IDrive drive, IDriveProject? associatedProject = null)
        {
            Services = services;
            _messageService = Services.GetRequiredService<IMessageService>();
            _branding = Services.GetRequiredService<IBranding>();
            _dispatcherService = Services.GetRequiredService<IDispatcherService>();
            _fileService = Services.GetRequiredService<IFileService>();
            _associatedProject = associatedProject;
            Drive = drive;
            Drive.FirmwareUpdated += Drive_FirmwareUpdated;
            // The drive gets a fresh GUID each time a view is built for it, and that GUID becomes
            // this view's Id.
            Drive.GuidString = Guid.NewGuid().ToString();
            Drive.OnCommunicationsUpdated += Drive_OnCommunicationsUpdated;
            // Runs before the context actions are built, so CanUpdateFirmware already reflects
            // whether communications are set up when the firmware menu entry is added.
            UpdateCanExecuteForFirmwareUpdate();
            ConfigureContextActions();
            TranslationSource.Instance.CultureChanged += Instance_CultureChanged;
            Launcher = Services.GetRequiredService<IDriveViewLauncher>();
            Launcher.Attach(this);
        }

        /// <summary>
        /// The menu is rebuilt so that each DisplayName is read again from the string resources for
        /// the new culture.
        /// </summary>
        private void Instance_CultureChanged(object? sender, EventArgs e)
        {
            ConfigureContextActions();
        }

        /// <summary>
        /// async void because it is an event handler; an exception from any option's
        /// InitialiseValues is logged here. Options are initialised one after another, each
        /// awaited before the next starts.
        /// </summary>
        private async void Drive_FirmwareUpdated(object? sender, FirmwareUpdatedEventArgs e)
        {
            try
            {
                // The try wraps the whole loop, so the first option that throws ends it and the
                // options after it are not initialised.
                foreach (IOption option in Drive.ConnectedOptions)
                {

                    await option.InitialiseValues();
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to initialise option values after firmware update");
            }
        }

        /// <summary>
        /// After a Yes, the drive is taken offline, its launcher windows are closed, and then the
        /// view is removed from the project; a No leaves everything untouched.
        /// </summary>
        [RelayCommand]
        public async Task RemoveThisDriveFromProject()
        {
            if (await _messageService.ShowYesNoAsync(AppStrings.RemoveDriveQuestion, AppStrings.RemoveDrive) == MessageResult.Yes)
            {
                // ConfigureAwait(false) lets the rest of this method resume off the UI thread,
                // which is why the project removal below is sent through the dispatcher.
                await GoOffLine().ConfigureAwait(false);
                Launcher.CloseAllForThis();
                _dispatcherService.Invoke(() =>
                {
                    // This will trigger a clean up of data
                    _associatedProject?.Remove(this);
                });
            }
        }

        /// <summary>
        /// Returns the GUID assigned in the constructor, so it stays stable for the life of this
        /// view.
        /// </summary>
        public string Id => Drive.GuidString;

        public IDrive Drive { get; }
        
        /// <summary>
        /// When local parameters differ from the drive's, the user chooses between pushing the
        /// local values, re-reading from the drive, or cancelling. Connection failures are logged
        /// and shown as an error dialog and are not rethrown to the caller.
        /// </summary>
        public async Task GoOnline()
        {
            // if parameters have changed then ask what to do about it
            try
            {
                if (Drive.ParameterManager.HasParametersChanged)
                {
                    Log.LogInformation("Parameters have changed since last connection");
                    MessageResult result =
                        await _messageService.ShowYesNoCancelAsync(AppStrings.SendChangeQuestion, AppStrings.GoingOnline);
                    // Cancel, or any result other than Yes or No, returns before connecting, so
                    // the drive stays offline.
                    if (result != MessageResult.Yes && result != MessageResult.No)
                    {
                        return;
                    }

                    // The drive is brought online before the write or read below, so that step
                    // runs against a connected drive.
                    await Drive.GoOnLine().ConfigureAwait(true);
                    if (result == MessageResult.Yes)
                    {
                        Log.LogInformation("Writing local changes to drive");
                        await Drive.WriteParametersWhichRequireIt();
                    }
                    else if (result == MessageResult.No)
                    {
                        Log.LogInformation("Re-reading parameters from drive, ignoring local changes");
                        await Drive.ReadParametersFromDrive();
                    }
                }
                else // just go online as normal
                {
                    await Drive.GoOnLine().ConfigureAwait(true);
                }
            }
            catch (DeviceConnectionException ex)
            {
                Log.LogError(ex, "Failed to go online");
                if (ex.Reason == DeviceConnectionException.ExceptionReason.SerialNumberMissMatch)
                {
                    // These stay empty when the exception carries no data, so the message is still
                    // formatted, just with blank serial numbers.
                    string expected = "";
                    string found = "";
                    if (ex.Data != null)
                    {
                        ex.Data.TryGetValue("Expected", out expected);
                        ex.Data.TryGetValue("Found", out found);
                    }
                    await _messageService
                        .ShowErrorAsync(
                            string.Format(ErrorMessageStrings.DriveSerialNumberMisMatch, expected, found),
                            ErrorMessageStrings.FailedToGoOnline).ConfigureAwait(false);
                }
                else
                {
                    await _messageService.ShowErrorAsync(AppStrings.FailedToGoOnlineHelp, ErrorMessageStrings.FailedToGoOnline).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to go online");
                await _messageService.ShowErrorAsync(AppStrings.FailedToGoOnlineHelp, ErrorMessageStrings.FailedToGoOnline).ConfigureAwait(false);
            }
        }
        
        public Task GoOffLine()
        {
            return Drive.GoOffLine();
        }

        public IDriveViewLauncher Launcher { get; }

        /// <summary>
        /// The order is wink, factory default, user default (only when supported), reset, firmware
        /// update (only when supported), and then remove from project.
        /// </summary>
        private void ConfigureContextActions()
        {
            // remove all current actions
            ContextActions.Clear();
            
            // Add wink
            ContextActions.Add(new ContextAction{Command = Drive.WinkCommand, DisplayName = AppStrings.Wink});
            ContextActions.Add(new ContextAction{Command = FactoryDefaultCommand, DisplayName = AppStrings.FactoryDefault});
            if (Drive.SupportsUserDefaults)
            {
                var userDefaultAction = new ContextAction { Command = UserDefaultCommand, DisplayName = AppStrings.UserDefault, IsVisible = Drive.HasUserDefaults };
                // Visibility follows HasUserDefaults only when the drive raises PropertyChanged;
                // otherwise it stays at the value read here.
                if (Drive is INotifyPropertyChanged driveWithUserDefaults)
                {
                    driveWithUserDefaults.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName?.Equals(nameof(IHasUserDeaults.HasUserDefaults)) ?? false)
                        {
                            userDefaultAction.IsVisible = Drive.HasUserDefaults;
                        }
                    };
                }
                ContextActions.Add(userDefaultAction);
            }

            ContextActions.Add(new ContextAction { Command = new RelayCommand(() =>
            {
                // A DriveOfflineException is swallowed without logging; any other exception is
                // logged, and the command returns normally either way.
                try
                {
                    Drive.DriveControl.ResetDriveAsync();
                }
                catch (DriveOfflineException)
                {
                    // ignored as this is expected
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Failed to reset drive");
                }
            }), DisplayName =AppStrings.Reset});
            if (Drive.SupportsFirmwareUpgrade)
            {
                ContextActions.Add(new ContextAction {Command = openFirmwareUpgradeCommand, DisplayName = AppStrings.FirmwareUpdate});
            }
            ContextActions.Add(new ContextAction{Command = RemoveThisDriveFromProjectCommand, DisplayName = AppStrings.RemoveFromProject});
        }

        private void Drive_OnCommunicationsUpdated(object? sender, CommunicationsAddressEventArgs args)
        {
            UpdateCanExecuteForFirmwareUpdate();
        }

        /// <summary>
        /// Called at construction and on each communications update, so the firmware command's
        /// enabled state follows the connection setup.
        /// </summary>
        private void UpdateCanExecuteForFirmwareUpdate()
        {
            CanUpdateFirmware = Drive.ConnectionManager.IsCommuncationsSetup;
            // Raises CanExecuteChanged so that bound controls query CanUpdateFirmware again.
            OpenFirmwareUpgradeCommand.NotifyCanExecuteChanged();
        }

        [ObservableProperty] private bool _canUpdateFirmware;

        [RelayCommand(CanExecute = nameof(CanUpdateFirmware))]
        private void OpenFirmwareUpgrade()
        {
            // Checked again at run time, because communications may have changed since CanExecute
            // was last evaluated.
            if (Drive.ConnectionManager.IsCommuncationsSetup)
            {
                Launcher.OpenFirmwareUpgrade();
            }
        }

        [RelayCommand]
        private Task ToggleConnectionMode()
        {
            // we are online and want to go off
            if (Drive.OnlineMode != OnlineMode.Offline)
            {
                return GoOffLine();
            }
            return GoOnline();
        }

        /// <summary>
        /// Returns true only when the lock check passes, the default address is free, the user
        /// confirms, and the drive reports success.
        /// </summary>
        [RelayCommand]
        public async Task<bool> FactoryDefault()
        {
            if (await CheckOperationIsAllowed())
            {
                // Verify how we are addressed..
                var addressParam = Drive.ParameterManager.GetParameter("Address");
                // A drive without an Address parameter skips the address check entirely.
                if (addressParam != null)
                {

                    // The address the drive will hold after the reset is checked before anything
                    // is written; for example, if that raw value is 5 and 5 is already taken on
                    // the network, the error names 5 and the method returns false.
                    ValueWithStatus address = addressParam.FactoryDefaultRaw;
                    var available = await Drive.IsAddressAvailableOnNetwork(address.AsInt);
                    if (!available)
                    {
                        await _messageService.ShowErrorAsync(
                            string.Format(ErrorMessageStrings.AddressnotAvailable_FactoryDefault,
                                          address.AsInt),
                            AppStrings.ErrorCaption);
                        return false;
                    }
                }

                var proceed = await _messageService.ShowYesNoAsync(AppStrings.FactoryDefaultWarning, AppStrings.SetToFactoryDefaultQuestion);
                // Only an explicit No stops the reset; any other result goes ahead.
                if (proceed == MessageResult.No)
                {
                    return false;
                }

                try
                {
                    // The drive's own result is returned; an exception falls through to the final
                    // return false after an error dialog.
                    return await Drive?.FactoryDefaultDrive();
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Failed to set factory defaults");
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToSetFactoryDefault, AppStrings.ErrorCaption);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the drive is unlocked, or when it is locked by another user and the
        /// user agrees to a remote unlock that succeeds. Every failure, including an unlock that
        /// throws, is logged and returns false.
        /// </summary>
        public async Task<bool> CheckOperationIsAllowed()
        {
            try
            {
                // first check if locked..
                switch (await Drive.ConnectionManager.GetWriteLockedState())
                {
                    case LockedStatus.LockedByAnotherUser:
                        if (await _messageService.ShowYesNoAsync(AppStrings.RemoteUnlockQuestion,
                                AppStrings.Unlock) == MessageResult.No)
                        {
                            return false;
                        }

                        await Drive.ConnectionManager.Unlock();
                        return true;
                    // This case cannot be cleared from here; the message tells the user to unlock
                    // with the device button and returns false.
                    case LockedStatus.LockedByThisUserWithDifferentHost:
                        await _messageService.ShowErrorAsync(string.Format(AppStrings.OptistickUnlockViaButton, BrandStrings.OptistickSmart),
                                AppStrings.Locked);
                        return false;
                    case LockedStatus.Unlocked:
                        return true;
                    // An unrecognised status throws, and the catch below turns that into a logged
                    // false.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to unlock");
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a file is written. The caller's path is used directly only when
        /// it already exists and does not end with the legacy extension; in every other case a save
        /// dialog is shown.
        /// </summary>
        public bool SaveParametersToFile(string? savePath, IEnumerable<string>? watchListParameters = default,
            IEnumerable<string>? chartListParameters = default, IEnumerable<byte>? changenotesBytes = default)
        {
            if (Drive == null)
            {
                Log.LogError("Drive is null calling SaveToFile?");
                return false;
            }

            // some dumb users edit the extension..aaaaargh!
            var pathTurned = !string.IsNullOrWhiteSpace(savePath) && !string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension) && savePath.EndsWith(FileExtensionStrings.LegacyParameterExtension);
            if (IsProblemWithFilePath(savePath) || pathTurned)
            {
                var isLegacy = Drive is OptiDriveLegacy;
                // Legacy drives offer two file types in the dialog, the current format and the
                // legacy one; other drives offer only the current format.
                string[] extensions = new string[isLegacy ? 2 : 1];
                string[] extenstionNames = new string[isLegacy ? 2 : 1];

                extensions[0] = FileExtensionStrings.ParameterExtension;
                extenstionNames[0] = FileExtensionStrings.ParameterDesc;
                // we are a legacy drive, so we will keep using .par as the default, but also expose the new file format
                if (isLegacy && !string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension))
                {
                    extensions[1] = FileExtensionStrings.LegacyParameterExtension;
                    extenstionNames[1] = FileExtensionStrings.LegacyParameterDesc;
                }
                // With no path given, the drive's DefaultFileName seeds the dialog.
                var fileName = string.IsNullOrEmpty(savePath) ? Drive.DefaultFileName : savePath;
                savePath = _messageService.ShowSaveDialog(fileName, extensions, extenstionNames);
            }

            // A cancelled dialog returns false. A path
            // matching neither extension also returns false.
            if (!string.IsNullOrWhiteSpace(savePath))
            {
                // The final extension picks the writer: the current extension saves a full
                // parameter file, and the legacy extension saves the legacy program format.
                if (savePath.EndsWith(FileExtensionStrings.ParameterExtension))
                {
                    return SaveParametersToIxviVelProFile(savePath, watchListParameters, chartListParameters, changenotesBytes);
                }
                if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension) && savePath.EndsWith(FileExtensionStrings.LegacyParameterExtension))
                {
                    return SaveParametersToIxviVelStudioFile(savePath);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false without writing when the drive is not an OptiDriveLegacy, because only
        /// that type can fill the legacy format.
        /// </summary>
        private bool SaveParametersToIxviVelStudioFile(string savePath)
        {
            if (Drive is not OptiDriveLegacy legacyDrive)
            {
                return false;
            }

            var file = new ParamProgram
            {
                FilePath = savePath
            };
            file.Save(legacyDrive, BrandStrings.CompanyNameShort);
            _fileService.SaveParameterFileToPath(file);
            Drive.ParameterFilePath = savePath;
            return true;
        }

        /// <summary>
        /// A path that does not exist yet counts as a problem, so saving to a new file always goes
        /// through the dialog.
        /// </summary>
        private bool IsProblemWithFilePath(string path)
        {
            return string.IsNullOrWhiteSpace(path) || !File.Exists(path);
        }

        private bool SaveParametersToIxviVelProFile(string savePath, IEnumerable<string>? watchListParameters, IEnumerable<string>? chartListParameters, IEnumerable<byte>? changeNotesBytes)
        {
            var file = new ParameterFile
            {
                FilePath = savePath
            };

            // Null watch and chart lists become empty lists, and null change notes become an empty
            // array, so the file always gets all four sections.
            List<string> wp = new List<string>();
            List<string> cp = new List<string>();
            if (watchListParameters != null)
            {
                wp.AddRange(watchListParameters);
            }

            if (chartListParameters != null)
            {
                cp.AddRange(chartListParameters);
            }

            file.Save(this.Drive, BrandStrings.CompanyNameShort, wp, cp, changeNotesBytes ?? Array.Empty<byte>());
            _fileService.SaveParameterFileToPath(file);
            // The drive records the path only after the file service has been handed the file, so
            // a save that throws leaves the old path in place.
            Drive.ParameterFilePath = savePath;
            return true;
        }

        [RelayCommand]
        public async Task WriteNameToDrive()
        {
            try
            {
                // The name is written only after the write lock is resolved; a refused unlock ends
                // silently, without an error dialog.
                if (await CheckOperationIsAllowed())
                {
                  await Drive?.WriteNameToDrive();
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to write name to drive");
                await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToWriteName, AppStrings.ErrorCaption);
            }
        }

        /// <summary>
        /// Follows the same steps as FactoryDefault, but checks the user-default address and can
        /// also reset network settings.
        /// </summary>
        [RelayCommand]
        public async Task<bool> UserDefault()
        {
            if (await CheckOperationIsAllowed())
            {
                // Verify how we are addressed..
                var addressParam = Drive.ParameterManager.GetParameter("Address");
                if (addressParam != null)
                {

                    // Checks the address the drive will take from its user defaults, not its
                    // factory defaults.
                    ValueWithStatus address = addressParam.UserDefaultRaw;
                    var available = await Drive.IsAddressAvailableOnNetwork(address.AsInt);
                    if (!available)
                    {
                        await _messageService.ShowErrorAsync(
                            string.Format(ErrorMessageStrings.AddressNotAvailable_UserDefault,
                                          address.AsInt),
                            AppStrings.ErrorCaption);
                        return false;
                    }
                }

                var proceed = await _messageService.ShowYesNoAsync(AppStrings.userDefaultWarning, AppStrings.SetToUserDefaultQuestion);
                if (proceed == MessageResult.No)
                {
                    return false;
                }
            
                try
                {
                    // The network-settings question is asked only when an EthernetModule is among
                    // the connected options; otherwise the reset flag stays false.
                    bool hasEthernetOption = Drive.ConnectedOptions.OfType<EthernetModule>().Any();
                    bool resetEthernetOption = false;

                    if (hasEthernetOption)
                    {
                        // ask whether we should be clearing out the settings or not
                        resetEthernetOption =
                            await _messageService.ShowYesNoAsync(AppStrings.DefaultNetworkSettingsQuestion,
                                AppStrings.DefaultNetworkSettings) == MessageResult.Yes;
                    }
                    return await Drive.UserDefaultDrive(resetEthernetOption);
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Failed to set user defaults");
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToSetUserDefault, AppStrings.ErrorCaption);
                }
            }
            return false;
        }
    }
}
