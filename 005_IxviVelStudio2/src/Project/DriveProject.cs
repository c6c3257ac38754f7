/*
 * Keeps the set of drive views in a project and the ways of adding them: from live drives, from a
 * network scan or virtual-drive dialog, or from saved scope and parameter files in current or
 * legacy formats. A file path is checked, sorted by extension, parsed through the file service,
 * checked for branding, and turned into a drive by DriveFactory before being wrapped in a
 * DriveView. Adding to Drives subscribes the project to that drive's online-mode changes, which
 * are combined into one project-wide online mode. Closing asks every dock tab and tool to save
 * first, and only then stops, shuts down and disposes each drive.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.FileUtilities.Exceptions;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IxviVelStudio2.Project
{
    public partial class DriveProject : ObservableObject, IDriveProject
    {
        private readonly IDispatcherService _dispatcher;
        private readonly IDockLayoutManager _dockLayoutManager;
        private readonly IParameterFavouritesService _favouritesService;
        private readonly IFileService _fileService;
        private readonly ILuaServiceFactory _luaServiceFactory;
        private readonly IMessageService _messageService;
        private readonly IDriveDefinitionRepro _repro;
        private readonly IServiceProvider _services;

        /// <summary>
        /// Generated into an observable FileName property that raises change notification.
        /// </summary>
        [ObservableProperty] private string _fileName = string.Empty;

        [ObservableProperty] private string _path = string.Empty;

        /// <summary>
        /// Resolves every dependency up front, so a missing registration fails at construction. The
        /// CollectionChanged hook is attached here so every later Add or Remove on Drives wires or
        /// unwires that drive's OnlineModeChanged handler.
        /// </summary>
        public DriveProject(IServiceProvider services)
        {
            _services = services;
            _fileService = _services.GetRequiredService<IFileService>();
            _messageService = _services.GetRequiredService<IMessageService>();
            _dispatcher = _services.GetRequiredService<IDispatcherService>();
            _dockLayoutManager = _services.GetRequiredService<IDockLayoutManager>();
            _repro = _services.GetRequiredService<IDriveDefinitionRepro>();
            _luaServiceFactory = services.GetRequiredService<ILuaServiceFactory>();
            _favouritesService = services.GetRequiredService<IParameterFavouritesService>();

            Drives.CollectionChanged += Drives_CollectionChanged;
        }


        /// <summary>
        /// Set only by its initializer, so it stays DateTime.MinValue.
        /// </summary>
        public DateTime LastSavedDateTime { get; } = DateTime.MinValue;

        /// <summary>
        /// DriveProjectFactory.Create sets this to the current UTC time.
        /// </summary>
        public DateTime CreationDateTime { get; set; } = new DateTime();

        public ObservableCollection<IDriveView> Drives { get; set; } = new ObservableCollection<IDriveView>();

        public event EventHandler<OnlineModeChangedEventArgs> ProjectOnlineModeChanged;

        /// <summary>
        /// GetService returns null when the window type is not registered, in which case nothing is
        /// shown; ShowDialog blocks until the window closes.
        /// </summary>
        public void ScanForDrives()
        {
            ScanNetworkWindow win = _services.GetService<ScanNetworkWindow>();
            if (win != null)
            {
                win.Owner = _services.GetService<MainWindow>();
                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            }
        }

        public void AddNewDrives(IEnumerable<IDrive> drives)
        {
            foreach (IDrive drive in drives)
            {
                AddNewDrive(drive);
            }
        }

        /// <summary>
        /// The drive gets the current UI language before its view is built. GoOnline is started but
        /// not awaited, so the drive is added while it is still connecting. Adding to Drives raises
        /// CollectionChanged, which subscribes to the drive's online-mode changes before DriveAdded
        /// fires. The dashboard opens only when this drive is the first in the project.
        /// </summary>
        public void AddNewDrive(IDrive drive)
        {
            if (TranslationSource.Instance.CurrentCulture != null)
            {
                drive.UpdateLanguage(TranslationSource.Instance.CurrentCulture.TwoLetterISOLanguageName);
            }

            IDriveView driveView = new DriveView(_services, drive, this);
            if (drive.DriveSource == DriveSource.Online)
            {
                driveView.GoOnline();
            }

            Drives.Add(driveView);

            DriveAdded?.Invoke(this, new DriveAddedEventArgs(driveView));

            if (Drives.Count == 1)
            {
                driveView.Launcher.OpenDashBoard();
            }
        }

        /// <summary>
        /// Unlike ScanForDrives, this uses GetRequiredService, so an unregistered window type
        /// throws instead of being skipped.
        /// </summary>
        public void AddVirtualDrive()
        {
            VirtualDriveSetup win = _services.GetRequiredService<VirtualDriveSetup>();
            win.Owner = _services.GetRequiredService<MainWindow>();
            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }

        /// <summary>
        /// The drive is shut down before its view leaves Drives; the removal then detaches the
        /// online-mode handler through Drives_CollectionChanged.
        /// </summary>
        public void Remove(IDriveView driveView)
        {
            var drive = driveView.Drive;

            drive.ShutDown();
            Drives.Remove(driveView);

            DriveRemoved?.Invoke(this, new DriveRemovedEventArgs(driveView));
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. The connection stored in the scope file
        /// is applied here rather than in OpenScopeFile, so views made by GetDriveFromFile for
        /// scope files do not get it.
        /// </summary>
        public Task AddScopeFileToProjectAsync(string filePath)
        {
            ScopeFile scopeFile = OpenScopeFile(filePath, out var driveView);

            Drives.Add(driveView);

            DriveAdded?.Invoke(this, new DriveAddedEventArgs(driveView));
            driveView.Drive.ConnectionManager.UpdateConnectionFromFile(scopeFile.Connection);
            driveView.Launcher.OpenScopeFromFile(scopeFile);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The parameter file's connection and parameter values are already applied inside
        /// OpenParameterFile, so only the editor needs opening here.
        /// </summary>
        public Task AddParameterFileToProjectAsync(string filePath)
        {
            ParameterFile parameterFile = OpenParameterFile(filePath, out var driveView);

            Drives.Add(driveView);

            DriveAdded?.Invoke(this, new DriveAddedEventArgs(driveView));
            driveView.Launcher.OpenParameterEditorFromFile(parameterFile);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Legacy scope files carry no connection data here, so the drive keeps the connection
        /// DriveFactory gave it.
        /// </summary>
        public Task AddLegacyScopeFileToProjectAsync(string filePath)
        {
            ScopeProgram scopeFile = OpenLegacyScopeProgram(filePath, out var driveView);

            Drives.Add(driveView);

            DriveAdded?.Invoke(this, new DriveAddedEventArgs(driveView));
            driveView.Launcher.OpenScopeFromFile(scopeFile);
            return Task.CompletedTask;
        }

        public Task AddLegacyParameterFileToProjectAsync(string filePath)
        {
            ParamProgram parameterFile = OpenLegacyParameterFile(filePath, out var driveView);

            Drives.Add(driveView);

            DriveAdded?.Invoke(this, new DriveAddedEventArgs(driveView));
            driveView.Launcher.OpenParameterEditorFromFile(parameterFile);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null or empty path, FileNotFoundException for a
        /// missing file, and FileLoadException when the extension matches none of the known types.
        /// </summary>
        public async Task AddFileToProjectAsync(string filePath)
        {
            ValidateFilePath(filePath);

            // we can work out the type of file from the extension
            string extension = System.IO.Path.GetExtension(filePath).Replace('.', ' ').Trim();
            if (extension == FileExtensionStrings.ScopePlotExtension)
            {
                await AddScopeFileToProjectAsync(filePath).ConfigureAwait(false);
            }
            else if (extension == FileExtensionStrings.ParameterExtension)
            {
                await AddParameterFileToProjectAsync(filePath).ConfigureAwait(false);
            }
            else if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension) &&
                     extension == FileExtensionStrings.LegacyParameterExtension)
            {
                await AddLegacyParameterFileToProjectAsync(filePath).ConfigureAwait(false);
            }
            else if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension) &&
                     extension == FileExtensionStrings.LegacyScopeExtension)
            {
                await AddLegacyScopeFileToProjectAsync(filePath).ConfigureAwait(false);
            }
            else
            {
                throw new FileLoadException("File not valid for project");
            }
        }

        /// <summary>
        /// Parses the file and builds a DriveView the same way as AddFileToProjectAsync, but does
        /// not add it to Drives or raise DriveAdded, so the caller owns the returned view.
        /// </summary>
        public IDriveView GetDriveFromFile(string filePath)
        {
            ValidateFilePath(filePath);

            // we can work out the type of file from the extension
            string extension = System.IO.Path.GetExtension(filePath).Replace('.', ' ').Trim();

            IDriveView driveView;

            if (extension == FileExtensionStrings.ScopePlotExtension)
            {
                OpenScopeFile(filePath, out driveView);
            }
            else if (extension == FileExtensionStrings.ParameterExtension)
            {
                OpenParameterFile(filePath, out driveView);
            }
            else if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension) &&
                     extension == FileExtensionStrings.LegacyParameterExtension)
            {
                OpenLegacyParameterFile(filePath, out driveView);
            }
            else if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension) &&
                     extension == FileExtensionStrings.LegacyScopeExtension)
            {
                OpenLegacyScopeProgram(filePath, out driveView);
            }
            else
            {
                throw new FileLoadException("File not valid for project");
            }

            return driveView;
        }

        /// <summary>
        /// Uses a fixed tab id; when the layout manager will not accept that id no new view model
        /// is created.
        /// </summary>
        public void OpenOverview()
        {
            string id = "NetworkOverview";
            if (!_dockLayoutManager.CanAddTab(id))
            {
                return;
            }

            var tabViewModel = new NetworkOverviewViewModel(
                _services, this)
            {
                Id = id,
                Description = AppStrings.NetworkOverview
            };
            _dockLayoutManager.AddTab(tabViewModel);
            Log.LogDebug("Opened Network overview");
        }

        /// <summary>
        /// Only drives already in the project are updated; drives added later pick up the language
        /// from TranslationSource when they are created.
        /// </summary>
        public void UpdateLanguage(string languageCode)
        {
            foreach (IDriveView driveView in Drives)
            {
                driveView.Drive.UpdateLanguage(languageCode);
            }
        }

        public event EventHandler<DriveAddedEventArgs> DriveAdded;

        public event EventHandler<DriveRemovedEventArgs> DriveRemoved;


        /// <summary>
        /// Tabs are checked before tools, and the first Cancelled or Error result returns false at
        /// once, leaving every drive connected and Drives unchanged. Tab closing and the final
        /// Clear go through the dispatcher, while connection Stop is awaited with
        /// ConfigureAwait(false), so later steps may run off the UI thread.
        /// </summary>
        public async Task<bool> CloseAsync()
        {
            // check tabs
            for (int tabIndex = 0; tabIndex < _dockLayoutManager.Tabs.Count; ++tabIndex)
            {
                SaveResult result = await _dockLayoutManager.Tabs[tabIndex].SaveWorkAsync();
                if (result == SaveResult.Cancelled || result == SaveResult.Error)
                {
                    return false;
                }
            }

            // check tools
            for (int toolIndex = 0; toolIndex < _dockLayoutManager.Tools.Count; ++toolIndex)
            {
                var result = await _dockLayoutManager.Tools[toolIndex].SaveWorkAsync();
                if (result == SaveResult.Cancelled || result == SaveResult.Error)
                {
                    return false;
                }
            }

            // disconnect from Drives
            foreach (var dv in Drives)
            {
                // Closes, without asking to save, every dock item whose id contains this drive's
                // id.
                _dispatcher.Invoke(() => { _dockLayoutManager.CloseWhereIdContainsNoSaving(dv.Id); });

                // Stop is only awaited when communications were set up; ShutDown and Dispose run
                // for every drive either way.
                if (dv.Drive.ConnectionManager.IsCommuncationsSetup)
                {
                    await dv.Drive.ConnectionManager.Connection.Stop(true).ConfigureAwait(false);
                }

                dv.Drive.ShutDown();

                if (dv.Drive is IDisposable disp)
                {
                    disp.Dispose();
                }
            }

            // Close Drive Views
            _dispatcher.Invoke(() => { Drives.Clear(); });

            return true;
        }

        /// <summary>
        /// An empty driveId means every drive in the project.
        /// </summary>
        public Task GoOnline(string driveId = "")
        {
            return ChangeConnectionState(true, driveId);
        }

        public Task GoOffline(string driveId = "")
        {
            return ChangeConnectionState(false, driveId);
        }

        /// <summary>
        /// Offline if any drive is offline, otherwise Online; an empty project counts as Online
        /// because Any returns false.
        /// </summary>
        public OnlineMode OnlineMode
        {
            get { return Drives.Any(d => d.Drive.OnlineMode == OnlineMode.Offline) ? OnlineMode.Offline : OnlineMode.Online; }
        }

        /// <summary>
        /// Branding is checked before the drive record, and the new drive remembers the path as its
        /// scope file.
        /// </summary>
        private ScopeFile OpenScopeFile(string filePath, out IDriveView driveView)
        {
            // interpret the file into a ScopeFile
            ScopeFile scopeFile = _fileService.OpenScopeFileFromPath(filePath);
            if (scopeFile == null)
            {
                throw new InvalidFileException("File is not a valid scope file", filePath);
            }

            if (!IsFileBrandingAcceptable(scopeFile.Brand))
            {
                throw new InvalidFileException("Branding mismatch", filePath);
            }

            // create a drive
            if (scopeFile.Drive == null)
            {
                throw new InvalidFileException("Could not get drive info from file", filePath);
            }

            driveView = CreateDriveFromFile(scopeFile.Drive);
            driveView.Drive.ScopeFilePath = filePath;

            return scopeFile;
        }

        /// <summary>
        /// Besides creating the drive, this applies the file's connection and parameter values to
        /// it, so every caller gets a fully loaded drive.
        /// </summary>
        private ParameterFile OpenParameterFile(string filePath, out IDriveView driveView)
        {
            ParameterFile parameterFile = _fileService.OpenParameterFileFromPath(filePath);
            if (parameterFile == null)
            {
                throw new InvalidFileException("File is not a valid parameter file", filePath);
            }

            if (!IsFileBrandingAcceptable(parameterFile.Brand))
            {
                throw new InvalidFileException("Branding mismatch", filePath);
            }

            // create a drive
            driveView = CreateDriveFromFile(parameterFile.Drive);
            driveView.Drive.ParameterFilePath = filePath;

            driveView.Drive.ConnectionManager.UpdateConnectionFromFile(parameterFile.Connection);
            driveView.Drive.ParameterManager.UpdateParametersFromFile(parameterFile);

            return parameterFile;
        }

        private ScopeProgram OpenLegacyScopeProgram(string filePath, out IDriveView driveView)
        {
            ScopeProgram scopeFile = _fileService.OpenLegacyScopeFileFromPath(filePath);
            if (scopeFile == null)
            {
                throw new InvalidFileException("File is not a valid scope file", filePath);
            }

            // create a drive
            if (scopeFile.driveScopeData == null)
            {
                throw new InvalidFileException("Could not get drive info from file", filePath);
            }

            if (!IsFileBrandingAcceptable(scopeFile.driveScopeData.DriveCompanyName))
            {
                throw new InvalidFileException("Branding mismatch", filePath);
            }

            driveView = CreateDriveFromFile(scopeFile);
            driveView.Drive.ScopeFilePath = filePath;

            return scopeFile;
        }

        private ParamProgram OpenLegacyParameterFile(string filePath, out IDriveView driveView)
        {
            ParamProgram parameterFile = _fileService.OpenLegacyParameterFileFromPath(filePath);
            if (parameterFile == null)
            {
                throw new InvalidFileException("File is not a valid parameter file", filePath);
            }

            // Legacy parameter files take their brand from the company name in driveParameterSet.
            if (!IsFileBrandingAcceptable(parameterFile.driveParameterSet.DriveCompanyName))
            {
                throw new InvalidFileException("Branding mismatch", filePath);
            }

            // create a drive
            driveView = CreateDriveFromFile(parameterFile);
            driveView.Drive.ParameterFilePath = filePath;

            return parameterFile;
        }

        /// <summary>
        /// Accepts an exact match, either name containing the other, or both names in the listed
        /// variant group. For example, a file brand of "JaltelioTest" is accepted when this build's
        /// name is "BRATATO".
        /// </summary>
        private bool IsFileBrandingAcceptable(string brandInFile)
        {
            // The checks run from cheapest to broadest, and the first match wins.
            if (brandInFile == BrandStrings.CompanyNameShort)
            {
                return true;
            }

            // allow any file with Jaltelio in the branding as long as this Opti is Jaltelio or BRATATOTest
            if (brandInFile.Contains(BrandStrings.CompanyNameShort))
            {
                return true;
            }
            // and flip it the other way
            if (BrandStrings.CompanyNameShort.Contains(brandInFile))
            {
                return true;
            }

            // all the Jaltelio variants
            HashSet<string> jaltelioVariants = new HashSet<string> { "BRATATO", "BRATATOTest", "JaltelioTest", "Jaltelio" };
            if (jaltelioVariants.Contains(BrandStrings.CompanyNameShort) && jaltelioVariants.Contains(brandInFile))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty string also raises ArgumentNullException, and the FileNotFoundException carries
        /// no path.
        /// </summary>
        private void ValidateFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// Each drive gets its own new Lua service. A null result from DriveFactory means the
        /// record describes no known drive and becomes UnknownDriveException. The other two
        /// overloads do the same for legacy parameter and scope programs.
        /// </summary>
        private IDriveView CreateDriveFromFile(DriveRecord drive)
        {
            var luaService = _luaServiceFactory.GetNewService(true);
            IDrive driveObj =
                DriveFactory.CreateFromFile(_repro, _favouritesService, luaService, drive);
            if (driveObj == null)
            {
                throw new UnknownDriveException();
            }

            if (TranslationSource.Instance.CurrentCulture != null)
            {
                driveObj.UpdateLanguage(TranslationSource.Instance.CurrentCulture.TwoLetterISOLanguageName);
            }

            return new DriveView(_services, driveObj, this);
        }

        private DriveView CreateDriveFromFile(ParamProgram savedParameterFile)
        {
            var luaService = _luaServiceFactory.GetNewService(true);
            IDrive driveObj =
                DriveFactory.CreateFromFile(_repro, _favouritesService, luaService, savedParameterFile);
            if (driveObj == null)
            {
                throw new UnknownDriveException();
            }

            if (TranslationSource.Instance.CurrentCulture != null)
            {
                driveObj.UpdateLanguage(TranslationSource.Instance.CurrentCulture.TwoLetterISOLanguageName);
            }

            return new DriveView(_services, driveObj, this);
        }

        private DriveView CreateDriveFromFile(ScopeProgram savedParameterFile)
        {
            var luaService = _luaServiceFactory.GetNewService(true);
            IDrive driveObj =
                DriveFactory.CreateFromFile(_repro, _favouritesService, luaService, savedParameterFile);
            if (driveObj == null)
            {
                throw new UnknownDriveException();
            }

            if (TranslationSource.Instance.CurrentCulture != null)
            {
                driveObj.UpdateLanguage(TranslationSource.Instance.CurrentCulture.TwoLetterISOLanguageName);
            }

            return new DriveView(_services, driveObj, this);
        }

        /// <summary>
        /// Keeps exactly one OnlineModeChanged subscription per drive in the collection: removed
        /// items are unsubscribed, added items subscribed, and Replace notifications do both.
        /// </summary>
        private void Drives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems?.Count > 0)
            {
                foreach (object oldItem in e.OldItems)
                {
                    if (oldItem is IDriveView driveView)
                    {
                        driveView.Drive.OnlineModeChanged -= Drive_OnlineModeChanged;
                    }
                }
            }

            if (e.NewItems?.Count > 0)
            {
                foreach (object newItem in e.NewItems)
                {
                    if (newItem is IDriveView driveView)
                    {
                        driveView.Drive.OnlineModeChanged += Drive_OnlineModeChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Combines per-drive changes: while any drive is offline the project reports Offline with
        /// itself as sender; once none are, the drive's own sender and arguments are forwarded
        /// unchanged.
        /// </summary>
        private void Drive_OnlineModeChanged(object sender, OnlineModeChangedEventArgs args)
        {
            if (Drives.Any(d => d.Drive.OnlineMode == OnlineMode.Offline))
            {
                ProjectOnlineModeChanged?.Invoke(this, new OnlineModeChangedEventArgs(OnlineMode.Offline));
            }
            else
            {
                ProjectOnlineModeChanged?.Invoke(sender, args);
            }
        }

        /// <summary>
        /// An unknown id throws before any drive changes state. Matching drives switch one after
        /// another, each awaited before the next starts.
        /// </summary>
        private async Task ChangeConnectionState(bool goOnline, string driveId)
        {
            if ((!string.IsNullOrEmpty(driveId)) && Drives.All(d => d.Id != driveId))
            {
                throw new ArgumentException($"No drive with {driveId} in project");
            }

            foreach (IDriveView driveView in Drives)
            {
                if (string.IsNullOrEmpty(driveId) || driveView.Id == driveId)
                {
                    if (goOnline)
                    {
                        await driveView.GoOnline().ConfigureAwait(false);
                    }
                    else
                    {
                        await driveView.GoOffLine().ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Static logger named after the class, shared by all instances.
        /// </summary>
        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(DriveProject));
    }
}
