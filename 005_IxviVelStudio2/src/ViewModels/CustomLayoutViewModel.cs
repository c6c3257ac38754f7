/*
 * Shows a custom layout, loaded from an XML file, on a WPF canvas for one drive and keeps it in
 * step with that drive. The constructor builds a CustomLayoutManager around a new Lua service and
 * control factory. It then subscribes to the drive's online-mode, theme and culture events, and
 * TidyUp removes those subscriptions and disposes the manager. Nothing is drawn until Attach
 * supplies a canvas and zoom handler and a file path has been set, and RefreshUiFromFile reloads
 * the file whenever either of these happens. Going online settles changed parameters and starts
 * monitoring, while going offline stops monitoring and dims the canvas.
 */
#pragma warning disable MVVMTK0034 // Backing field should be lowercase
namespace IxviVelStudio2.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using BelsaBex.Ots.CustomLayout;
    using BelsaBex.Ots.Devices;
    using BelsaBex.Ots.Services;
    using Microsoft.Extensions.Logging;
    using Microsoft.Win32;
    using IxviVelStudio2.CustomLayout;
    using IxviVelStudio2.Project;
    using Resources.Strings;
    using Services;
    using Wpf.Ui.Appearance;
    using Controls = System.Windows.Controls;

    public partial class CustomLayoutViewModel : ObservableObject, ITabItem
    {
        private static readonly ILogger Log =
         BelsaBex.Logging.LogFactoryManager.CreateLogger(nameof(CustomLayoutViewModel));
        private readonly IDrive _drive;
        private readonly IMessageService _messageService;
        private readonly IViewCloser _viewCloser;
        private AsyncRelayCommand? _closeCommand;
        /// <summary>
        /// Set once by Attach. It blocks repeat attachment and stops files from loading before a
        /// canvas exists.
        /// </summary>
        private bool _isAttached;
        /// <summary>
        /// Assigned by SetupLayoutManager during construction. ImageLocationPath and every handler
        /// read it, so that setup call must stay first in the constructor.
        /// </summary>
        private CustomLayoutManager _layoutManager;
        /// <summary>
        /// Drive_OnlineModeChanged sets this to 1.0 when online and 0.5 when offline.
        /// </summary>
        [ObservableProperty]
        private double _canvasOpacity = 1.0;

        /// <summary>
        /// IsOnline is computed from this field, so its change notification is raised alongside.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOnline))]
        private OnlineMode _onlineMode;

        [ObservableProperty]
        private bool _showDebugOptions = false;

        [ObservableProperty]
        private string _header = string.Empty;

        /// <summary>
        /// Null until Attach, so the zoom commands do nothing before then.
        /// </summary>
        private IZoomHandler? _zoomHandler;

        public string CurrentFilePath { get; set; } = string.Empty;

        public string FilePath { get; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Id { get; set; } = string.Empty;

        public CustomLayoutViewModel(IDrive drive, IMessageService messageService, IViewCloser viewCloser, ILuaServiceFactory luaServiceFactory, IDispatcherService dispatchService)
        {
            SetupLayoutManager(drive, luaServiceFactory, dispatchService);
            ImageLocationPath = OptiToolDirectories.ImagesPath;
            _messageService = messageService;
            _viewCloser = viewCloser;
            _drive = drive;
            _drive.OnlineModeChanged += Drive_OnlineModeChanged;
            // Runs the handler once to match the drive's current mode. Because the handler is
            // async void, the constructor carries on at its first await, for example while the
            // yes/no/cancel prompt is open.
            Drive_OnlineModeChanged(this, new OnlineModeChangedEventArgs(drive.OnlineMode));
            ApplicationThemeManager.Changed += ApplicationThemeManagerOnChanged;
            Resources.TranslationSource.Instance.CultureChanged += Instance_CultureChanged;
        }

        /// <summary>
        /// Has no backing field here; the value lives in the layout manager.
        /// </summary>
        public string ImageLocationPath
        {
            get => _layoutManager.ImagePath;
            set => _layoutManager.ImagePath = value;
        }

        /// <summary>
        /// The full tab title, with any markers to indicate dirty status etc.
        /// </summary>
        public string Title => this.GetTabTitle();

        /// <summary>
        /// Always false, so Close never saves and the tab never shows as having unsaved work.
        /// </summary>
        public bool IsDirty => false;

        /// <summary>
        /// Trim removes the stray space left by an empty part; with an empty name the result starts
        /// with the type name instead of a space.
        /// </summary>
        public string ToolTip => $"{_drive.Name} {_drive.DriveTypeName} {_drive.Rating.RatingString}".Trim();

        public Task<SaveResult> SaveWorkAsync()
        {
            return Task.FromResult(SaveResult.NothingToSave);
        }

        /// <summary>
        /// When the tab needs to close, do not prompt the user, just tidy up ready to exit
        /// </summary>
        public void TidyUp()
        {
            // Unhooks the drive, static theme and singleton culture events so they no longer hold
            // or call into this instance.
            _drive.OnlineModeChanged -= Drive_OnlineModeChanged;
            ApplicationThemeManager.Changed -= ApplicationThemeManagerOnChanged;
            Resources.TranslationSource.Instance.CultureChanged -= Instance_CultureChanged;
            // The manager is prepared for closing before it is disposed.
            _layoutManager.PrepareToClose();
            _layoutManager.Dispose();
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

        public bool IsOnline => OnlineMode == OnlineMode.Online;

        [RelayCommand]
        private void ZoomIn()
        {
            _zoomHandler?.ZoomIn();
        }

        [RelayCommand]
        private void ZoomOut()
        {
            _zoomHandler?.ZoomOut();
        }

        [RelayCommand]
        private void SizeCanvasToFit()
        {
            _zoomHandler?.SizeToFit();
        }

        [RelayCommand]
        private void SizeCanvasToFitWidth()
        {
            _zoomHandler?.SizeToWidth();
        }

        [RelayCommand]
        private void SizeCanvasToFitHeight()
        {
            _zoomHandler?.SizeToHeight();
        }

        private void SetupLayoutManager(IDrive drive, ILuaServiceFactory luaServiceFactory, IDispatcherService dispatchService)
        {
            // Each view model gets its own Lua service, which the control factory and the layout
            // manager share.
            var luaService = luaServiceFactory.GetNewService(true);
            IControlFactory controlFactory = new ControlFactory(luaService, drive.ParameterManager);
            _layoutManager = new CustomLayoutManager(drive, luaService, dispatchService, controlFactory);
        }

        public void Attach(Canvas canvas, IZoomHandler zoomHandler)
        {
            // A second call leaves the first canvas and zoom handler in place.
            if (_isAttached)
            {
                return;
            }
            _layoutManager.CanvasWrapper = new CanvasWrapper(canvas);
            _zoomHandler = zoomHandler; 
            _isAttached = true;
            
            // Loads any path that OpenFrom set before the canvas existed.
            RefreshUiFromFile();
        }

        private void ApplicationThemeManagerOnChanged(ApplicationTheme theme, Color __)
        {
            // A theme change rebuilds the whole view from the file; the theme and colour arguments
            // are not used.
            RefreshUiFromFile();
        }

        private void Instance_CultureChanged(object? sender, EventArgs e)
        {
            if (Resources.TranslationSource.Instance.CurrentCulture != null)
            {
                // Passes the two-letter language code, for example "de".
                _layoutManager.UpdateLanguage(Resources.TranslationSource.Instance.CurrentCulture.TwoLetterISOLanguageName);
            }
        }

        private async Task Close()
        {
            // If saving is aborted or fails, the method returns before TidyUp and the tab stays
            // open.
            if (IsDirty)
            {
                var result = await SaveWorkAsync();
                if (result == SaveResult.Aborted || result == SaveResult.Failed)
                    return;
            }
            
            TidyUp();
            _viewCloser.Close(this);
        }

        private async void Drive_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs args)
        {
            // Set first so IsOnline reflects the new status.
            OnlineMode = args.Status;
            if (IsOnline)
            {
                CanvasOpacity = 1.0;
                // Local edits are settled before monitoring starts: Yes writes them, No re-reads
                // the drive and Cancel drops pending write requests. Monitoring starts in all
                // three cases.
                if (_drive.ParameterManager.HasParametersChanged)
                {
                    Log.LogInformation("Parameters have changed since last connection");

                    MessageResult result = await _messageService.ShowYesNoCancelAsync(AppStrings.SendChangeQuestion, AppStrings.GoingOnline);
                    if (result == MessageResult.Yes)
                    {
                        Log.LogInformation("Writing local changes to drive");
                        await _drive.WriteParametersWhichRequireIt();
                    }
                    else if (result == MessageResult.No)
                    {
                        Log.LogInformation("Re-reading parameters from drive, ignoring local changes");
                        await _drive.ReadParametersFromDrive();
                    }
                    else
                    {
                        _drive.ParameterManager.CancelWriteRequests();
                    }
                }
                _layoutManager.StartMonitor();
            }
            else
            {
                CanvasOpacity = 0.5;
                _layoutManager.StopMonitor();

            }
        }

        [RelayCommand]
        private void OpenFile()
        {
            OpenFileDialog openFileDialog = new()
            {
                CheckFileExists = true,
                Multiselect = false,
                Filter = "xml | *.xml",
            };
            // ShowDialog returns bool?, so only an explicit true goes on.
            var result = openFileDialog.ShowDialog(Application.Current.MainWindow);
            if (result == true)
            {
                OpenFolderDialog folderDialog = new()
                {
                    InitialDirectory = new System.IO.FileInfo(openFileDialog.FileName).Directory?.FullName,
                    Multiselect = false,
                    Title = "Select the images folder for this view. Pressing cancel will leave the last used folder",
                };
                var folderResult = folderDialog.ShowDialog(Application.Current.MainWindow);
                // Cancelling keeps the previous image path.
                if (folderResult == true)
                {
                    ImageLocationPath = folderDialog.FolderName;
                }
                try
                {
                    // RefreshUiFromFile already catches load failures, so this block only sees
                    // exceptions that escape it; the error message is not awaited.
                    OpenFrom(openFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Failed to parse");
                    _messageService.ShowErrorAsync(ex.Message, AppStrings.ErrorCaption);
                }
            }
        }
        public void OpenFrom(string filePath)
        {
            // The path is stored even when no canvas is attached, and Attach loads it later.
            CurrentFilePath = filePath;
            
            RefreshUiFromFile();
        }

        [RelayCommand]
        private void SaveView()
        {
            // Writes beside the current file with "test" appended; layout.xml becomes
            // layout.xmltest.
            _layoutManager.SaveView(CurrentFilePath + "test");
        }
        [RelayCommand]
        private void RefreshUiFromFile()
        {
            // Returns early with no file chosen, which also covers Attach and theme changes before
            // any file has been opened.
            if (string.IsNullOrEmpty(CurrentFilePath))
                return;

            if (_isAttached)
            {
                try
                {
                    _layoutManager.UpdateFromFile(CurrentFilePath);
                    // Every load resets the zoom and then fits the canvas to the view.
                    _zoomHandler?.ResetZoomFactor();
                    _zoomHandler?.SizeToFit();
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Failed to load view");
                    // Shows a generic message while the details go to the log; the call is not
                    // awaited.
                    _messageService.ShowErrorAsync(ErrorMessageStrings.ViewLoadFailed, AppStrings.ErrorCaption);
                }
            }

        }

        /// <summary>
        /// Title delegates here, so both return the same string.
        /// </summary>
        public string GetTabTitle() => TabExtension.CreateTabTitle(this);
    }
}
#pragma warning restore MVVMTK0034 // Backing field should be lowercase
