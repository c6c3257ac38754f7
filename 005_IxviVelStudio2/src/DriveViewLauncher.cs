/*
 * Opens the per-drive tool views (dashboard, parameter editor, scope, drive control, custom
 * layouts, block diagram, trip codes) as docked tabs or tools, and shows the firmware and
 * communications dialogs. Attach must run first: it stores the drive view that the Id and Drive
 * shortcuts read, and it fills CustomTools from the drive's tool folder. Each open method checks a
 * branding flag, builds an id from a prefix plus the drive id, and returns quietly if the dock
 * layout manager refuses that id. Otherwise it builds the view model from the injected services
 * and hands it to the dock layout manager. CloseAllForThis later closes views by matching that
 * same drive id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications.Enums;
using BelsaBex.FileUtilities;
using BelsaBex.Logging;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Views;

namespace IxviVelStudio2;

public partial class DriveViewLauncher : IDriveViewLauncher
{
    /// <summary>
    /// One shared logger for every launcher instance; TrackEvent calls send the drive type name as
    /// the event argument.
    /// </summary>
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("DriveViewLauncher");

    /// <summary>
    /// Maps each view type to its localized display name, which GetTabTitle combines with the drive
    /// name; every typeof lookup below has an entry here, so none of them throws
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Type, string> ToolNames = new()
    {
        { typeof(DashboardView), AppStrings.Dashboard },
        { typeof(ParameterSetView), AppStrings.Parameters },
        { typeof(ScopeView), AppStrings.Scope },
        { typeof(DriveControl), AppStrings.DriveControl },
        { typeof(Views.CustomLayout), AppStrings.IOStatus },
        { typeof(TripCodeView), AppStrings.TripCodeViewer },
        { typeof(BlockDiagramLayout), AppStrings.BlockDiagram },
    };

    private readonly IClipboardService _clipboardService;
    private readonly IDispatcherService _dispatcherService;
    private readonly IFileService _fileService;
    private readonly ILuaServiceFactory _luaServiceFactory;
    private readonly IMessageService _messageService;
    private readonly IProjectManager _projectManager;
    private readonly IViewCloser _viewCloser;
    private readonly IDockLayoutManager _dockLayoutManager;
    private readonly IWindowsPowerManager _powerManager;
    private readonly IShareService _shareService;
    private readonly IProgressService _progressService;
    private readonly IDriveDefinitionRepro _definitionRepro;
    private readonly IParameterFavouritesService _favouritesService;
    private readonly IScopePresetService _scopePresetService;

    /// <summary>
    /// Only stores the dependencies; no drive is known until Attach, so no method that reads Id or
    /// Drive may run before it.
    /// </summary>
    public DriveViewLauncher(
        IServiceProvider services,
        IClipboardService clipboardService,
        IDispatcherService dispatcherService,
        IFileService fileService,
        ILuaServiceFactory luaServiceFactory,
        IMessageService messageService,
        IProjectManager projectManager,
        IViewCloser viewCloser,
        IBranding branding,
        IDockLayoutManager dockLayoutManager,
        IWindowsPowerManager powerManager,
        IShareService shareService,
        IProgressService progressService,
        IDriveDefinitionRepro definitionRepro,
        IParameterFavouritesService favouritesService,
        IScopePresetService scopePresetService)
    {
        Services = services;
        Branding = branding;
        _clipboardService = clipboardService;
        _dispatcherService = dispatcherService;
        _fileService = fileService;
        _luaServiceFactory = luaServiceFactory;
        _messageService = messageService;
        _projectManager = projectManager;
        _viewCloser = viewCloser;
        _dockLayoutManager = dockLayoutManager;
        _powerManager = powerManager;
        _shareService = shareService;
        _progressService = progressService;
        _definitionRepro = definitionRepro;
        _favouritesService = favouritesService;
        _scopePresetService = scopePresetService;
    }

    /// <summary>
    /// Tools listed in the drive's dir.xmls whose file exists; OpenCustomLayout takes one of these
    /// entries.
    /// </summary>
    public List<Tool> CustomTools { get; } = new();

    /// <summary>
    /// Both shortcuts dereference DriveView, so they throw NullReferenceException until Attach has
    /// set it.
    /// </summary>
    private string Id => DriveView.Id;

    private IDrive Drive => DriveView.Drive;

    public IServiceProvider Services { get; set; }

    public IDriveView DriveView { get; set; }

    public IBranding Branding { get; }

    /// <summary>
    /// Attach appends to CustomTools without clearing it, and exceptions from reading or
    /// deserializing dir.xmls propagate to the caller.
    /// </summary>
    public void Attach(IDriveView drive)
    {
        DriveView = drive;
        PopulateTools(drive);
    }

    /// <summary>
    /// RelayCommand generates an OpenDashBoardCommand property for binding; the same holds for
    /// every attributed method here, which is why the class is partial.
    /// </summary>
    [RelayCommand]
    public void OpenDashBoard()
    {
        // Throws NotSupportedException when the branding disables the function, before any tab
        // state is checked.
        CheckFunctionSupported(Branding.SupportsDashBoard);
        string id = "Dashboard_" + DriveView.Id;
        // CanAddTab refusing the id, for example when a tab with that id is already open, ends the
        // call with no message.
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        CustomLayoutManager layoutManager = GetCustomLayoutManager();
        // The dashboard gets its own layout manager, and through it its own Lua service, plus the
        // path of a drive-specific Dashboard.xmls or an empty string.
        DashboardViewModel viewModel = new(Branding, _dispatcherService, _viewCloser, DriveView, _clipboardService, _messageService, layoutManager)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(DashboardView)]),
            DriveWithDisplayFilePath = GetDriveWithDisplayFilePath()
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogDebug("Opened dashboard");
    }

    [RelayCommand]
    public void OpenParameterEditor()
    {
        CheckFunctionSupported(Branding.SupportsParameterEditing);
        // Shares its id with the two file-based overloads, so only one parameter editor per drive
        // can be open, whether it was started live or from a file.
        string id = "Parameter_" + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        ParameterSetViewModel viewModel = new(Services, DriveView)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(ParameterSetView)])
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogInformation("PARAMETER EDITOR OPENED");
        Log.TrackEvent("Parameter screen opened - {0}", Drive.DriveTypeName);
    }

    /// <summary>
    /// If a parameter editor is already open for this drive, CanAddTab fails and the file is not
    /// loaded at all.
    /// </summary>
    public void OpenParameterEditorFromFile(ParameterFile parameterFile)
    {
        CheckFunctionSupported(Branding.SupportsParameterEditing);
        string id = "Parameter_" + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        ParameterSetViewModel viewModel = new(Services, DriveView)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(ParameterSetView)]),
            FilePath = parameterFile.FilePath
        };
        // Watch settings are applied before the tab is added and notes after it; the calls keep
        // that order.
        viewModel.ConfigureWatchFromFile(parameterFile);
        _dockLayoutManager.AddTab(viewModel);
        viewModel.ConfigureNotesFromFile(parameterFile);
        Log.LogDebug("Opened parameter from {path}", parameterFile.FilePath);
        Log.TrackEvent("Parameter screen opened from file - {0}", Drive.DriveTypeName);
    }

    /// <summary>
    /// ParamProgram is the legacy format: FileIsLegacy is set and no watch or notes configuration
    /// is applied.
    /// </summary>
    public void OpenParameterEditorFromFile(ParamProgram parameterFile)
    {
        CheckFunctionSupported(Branding.SupportsParameterEditing);
        string id = "Parameter_" + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        ParameterSetViewModel viewModel = new(Services, DriveView)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(ParameterSetView)]),
            FilePath = parameterFile.FilePath,
            FileIsLegacy = true
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogDebug("Opened parameter from {path}", parameterFile.FilePath);
        Log.TrackEvent("Parameter screen opened from file (legacy) - {0}", Drive.DriveTypeName);
    }

    [RelayCommand]
    public void OpenScope()
    {
        CheckFunctionSupported(Branding.SupportsScope);
        string id = "Scope_" + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        ScopeViewModel viewModel = new(DriveView, _messageService, _dispatcherService, _fileService, _projectManager, _viewCloser, _powerManager, _shareService, _dockLayoutManager, _progressService, _scopePresetService)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(ScopeView)])
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogDebug("Opened scope");
        Log.TrackEvent("Scope screen opened - {0}", Drive.DriveTypeName);
    }

    public void OpenScopeFromFile(ScopeFile scopeFile)
    {
        CheckFunctionSupported(Branding.SupportsScope);
        // The file path is part of the id, so several file-based scopes can be open per drive, but
        // the same file only once; the live scope uses the shorter id.
        string id = "Scope_" + Id + "_" + scopeFile.FilePath;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        ScopeViewModel viewModel = new(scopeFile, DriveView, _messageService, _dispatcherService, _fileService, _projectManager, _viewCloser, _powerManager, _shareService, _dockLayoutManager, _progressService, _scopePresetService)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(ScopeView)])
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogDebug("Opened scope from {path}", scopeFile.FilePath);
        Log.TrackEvent("Scope screen opened from file - {0}", Drive.DriveTypeName);
    }

    /// <summary>
    /// Same as the ScopeFile overload, using the ScopeProgram constructor; only the tracked event
    /// text marks it as legacy.
    /// </summary>
    public void OpenScopeFromFile(ScopeProgram scopeFile)
    {
        CheckFunctionSupported(Branding.SupportsScope);
        string id = "Scope_" + Id + "_" + scopeFile.FilePath;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        ScopeViewModel viewModel = new(scopeFile, DriveView, _messageService, _dispatcherService, _fileService, _projectManager, _viewCloser, _powerManager, _shareService, _dockLayoutManager, _progressService, _scopePresetService)
        {
            Id = id,
            Description = GetTabTitle(ToolNames[typeof(ScopeView)])
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogDebug("Opened scope from {path}", scopeFile.FilePath);
        Log.TrackEvent("Scope screen opened from file (legacy) - {0}", Drive.DriveTypeName);
    }

    [RelayCommand]
    public void OpenDriveControl()
    {
        CheckFunctionSupported(Branding.SupportsDriveControl);
        string id = "DriveControl_" + Id;
        // Drive control goes into the tool area, not the tab area, so it uses CanAddTool and
        // AddTool and sets Title rather than Description.
        if (!_dockLayoutManager.CanAddTool(id))
        {
            return;
        }

        DriveControlViewModel viewModel = new(DriveView, _viewCloser, _messageService)
        {
            Id = id,
            Title = GetTabTitle(ToolNames[typeof(DriveControl)])
        };
        _dockLayoutManager.AddTool(viewModel);
        Log.LogDebug("Opened drive control");
        Log.TrackEvent("Drive control screen opened - {0}", Drive.DriveTypeName);
    }

    [RelayCommand]
    public void OpenCustomLayout(Tool tool)
    {
        CheckFunctionSupported(Branding.SupportsCustomLayout);
        // The id is the tool's first name value followed by the drive id; if Name is empty the
        // null-conditional yields null, the concatenation treats it as empty, and the id is just
        // the drive id.
        string id = tool.Name.FirstOrDefault()?.Value + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        CustomLayoutViewModel viewModel = new(Drive, _messageService, _viewCloser, _luaServiceFactory, _dispatcherService)
        {
            Description = GetTabTitle(tool.Name.FirstOrDefault()?.Value),
            Id = id
        };

        try
        {
            // The layout file is read from the tool folder named by the drive IdCode as four hex
            // digits, e.g. IdCode 26 gives folder "001A"; this matches the folder PopulateTools
            // checked.
            viewModel.OpenFrom(Path.Combine(OptiToolDirectories.ToolsPath, $"{Drive.IdCode:X4}", tool.File));
            _dockLayoutManager.AddTab(viewModel);
            Log.LogDebug("Opened custom layout screen {file}", tool.File);
            Log.TrackEvent("Opened custom layout screen {0} - {1}", tool.File, Drive.DriveTypeName);
        }
        catch (Exception ex)
        {
            Log.LogError("Failed to load IO with: {error}", ex);
            // ShowErrorAsync is not awaited, so the method returns before the error message is
            // dismissed; the tab is not added when loading fails.
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToLoadScreen, "Load Error");
        }
    }

    [RelayCommand]
    public void OpenBlockDiagram()
    {
        CheckFunctionSupported(Branding.SupportsBlockDiagrams);
        string id = "Block_Diagram" + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        // BlockLibrary and the keyboard service are resolved from the service provider here rather
        // than injected, so both must be registered or GetRequiredService throws.
        BlockDiagramLayoutViewModel viewModel = new(
            Drive,
            _messageService,
            _viewCloser,
            _luaServiceFactory,
            _dispatcherService,
            Services.GetRequiredService<BlockLibrary>(),
            _clipboardService,
            Services.GetRequiredService<IKeyBoardService>())
        {
            Description = GetTabTitle("Block Diagram"),
            Id = id
        };

        try
        {
            // The user picks the file; if the dialog is cancelled, nothing is loaded but the empty
            // diagram tab is still added.
            Microsoft.Win32.OpenFileDialog dlg = new();
            if (dlg.ShowDialog() == true)
            {
                viewModel.OpenFrom(dlg.FileName);
            }

            _dockLayoutManager.AddTab(viewModel);
            Log.LogDebug("Opened Lift IO screen");
        }
        catch (Exception ex)
        {
            Log.LogError("Failed to load IO with: {error}", ex);
            // TidyUp releases the view model's resources, because it never reaches the dock layout
            // manager on this path.
            viewModel.TidyUp();
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToLoadScreen, AppStrings.ErrorCaption);
        }
    }

    [RelayCommand]
    public void OpenTripInfo()
    {
        CheckFunctionSupported(Branding.SupportsTripInfo);
        string id = "Trip" + Id;
        if (!_dockLayoutManager.CanAddTab(id))
        {
            return;
        }

        TripCodeViewModel viewModel = new(Drive, _dispatcherService, _viewCloser)
        {
            Description = GetTabTitle(ToolNames[typeof(TripCodeView)]),
            Id = id
        };
        _dockLayoutManager.AddTab(viewModel);
        Log.LogDebug("Opened trip code screen");
        Log.TrackEvent("Trip code screen opened - {0}", Drive.DriveTypeName);
    }

    [RelayCommand]
    public void OpenFirmwareUpgrade()
    {
        CheckFunctionSupported(Branding.SupportsFirmwareUpdate);
        // Without a connection address the firmware dialog is not shown and no message is given.
        if (!Drive.ConnectionAddress.HasValue)
        {
            return;
        }

        // The window comes from the service provider and is owned by the main window; ShowDialog
        // blocks until it closes.
        Windows.FirmwareUpdate firmwareUpdate = Services.GetRequiredService<Windows.FirmwareUpdate>();
        firmwareUpdate.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        firmwareUpdate.Owner = Services.GetRequiredService<Windows.MainWindow>();
        firmwareUpdate.AttachDrive(Drive);
        firmwareUpdate.ShowDialog();
    }

    /// <summary>
    /// No branding check guards this dialog, unlike the other open methods.
    /// </summary>
    [RelayCommand]
    public void OpenUpdateComms()
    {
        Window window = new Windows.CommunicationsSettings(Services, Drive);
        window.Owner = Services.GetRequiredService<Windows.MainWindow>();
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        window.ShowDialog();
    }

    /// <summary>
    /// Only OptiStickLegacy and EthernetModule connection options have dashboards; any other option
    /// falls through the switch and nothing opens.
    /// </summary>
    [RelayCommand]
    private void OpenConnectionOptionDashboard()
    {
        switch (Drive.ConnectionOption)
        {
            case OptiStickLegacy optiStick:
            {
                // These ids use the connection address friendly name rather than the drive id, so
                // CloseAllForThis does not match them; a null address gives just the prefix, e.g.
                // "Optistick_".
                string id = "Optistick_" + optiStick.ConnectionAddress?.FriendlyName;
                if (!_dockLayoutManager.CanAddTab(id))
                {
                    return;
                }

                OptistickLegacyDashboardViewModel viewModel = new(optiStick, _dispatcherService, _viewCloser, _progressService, _definitionRepro, _projectManager, _luaServiceFactory, _favouritesService, _fileService, _messageService)
                {
                    Id = id
                };
                _dockLayoutManager.AddTab(viewModel);
                break;
            }
            case EthernetModule ethernetModule:
            {
                string id = "Ethernet_" + ethernetModule.ConnectionAddress?.FriendlyName;
                if (!_dockLayoutManager.CanAddTab(id))
                {
                    return;
                }

                EthernetModuleDashboardViewModel viewModel = new(Drive, ethernetModule, _dockLayoutManager, _dispatcherService, _viewCloser, _progressService, _messageService)
                {
                    Id = id
                };
                _dockLayoutManager.AddTab(viewModel);
                break;
            }
        }
    }

    /// <summary>
    /// Throws instead of returning so that a command invoked on a branding that lacks the feature
    /// fails loudly rather than opening an unsupported view.
    /// </summary>
    private void CheckFunctionSupported(bool isSupported)
    {
        if (!isSupported)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Closes every docked view whose id contains this drive id, which covers the ids built with
    /// the drive id above.
    /// </summary>
    public void CloseAllForThis()
    {
        _dockLayoutManager.CloseWhereIdContains(Id);
    }

    private string GetDriveWithDisplayFilePath()
    {
        // E2 drives use a two-digit hex folder and others use four, e.g. IdCode 26 gives "1A" for
        // E2 and "001A" otherwise.
        string folder = Drive.DriveType == OptiDriveType.E2
            ? $"{Drive.IdCode:X2}"
            : $"{Drive.IdCode:X4}";
        string path = Path.Combine(OptiToolDirectories.ToolsPath, folder, "Dashboard.xmls");
        if (File.Exists(path))
        {
            return path;
        }

        // An empty string tells the dashboard there is no drive-specific display file.
        return string.Empty;
    }

    private CustomLayoutManager GetCustomLayoutManager()
    {
        // A fresh Lua service is created per call, and both the control factory and the layout
        // manager use that same instance, so each dashboard has its own script state.
        ILuaService luaService = _luaServiceFactory.GetNewService(true);
        CustomLayout.ControlFactory controlFactory = new(luaService, Drive.ParameterManager);
        return new CustomLayoutManager(Drive, luaService, _dispatcherService, controlFactory)
        {
            CanvasWrapper = new CustomLayout.CanvasWrapper(),
            ImagePath = OptiToolDirectories.ImagesPath
        };
    }

    private void PopulateTools(IDriveView drive)
    {
        // Always uses the four-digit hex folder, unlike GetDriveWithDisplayFilePath, which uses
        // two digits for E2 drives.
        string toolsFolder = Path.Combine(OptiToolDirectories.ToolsPath, $"{drive.Drive.IdCode:X4}");
        string dirFile = Path.Combine(toolsFolder, "dir.xmls");
        // A missing dir.xmls, or one that does not deserialize to ToolsDir, leaves CustomTools
        // unchanged.
        if (!File.Exists(dirFile))
        {
            return;
        }

        ToolsDir toolsDir = DeserializeToolsDir(dirFile);
        if (toolsDir == null)
        {
            return;
        }

        // Entries whose file is not in the tool folder are skipped, so only openable tools are
        // offered.
        foreach (Tool tool in toolsDir.Tools)
        {
            if (File.Exists(Path.Combine(toolsFolder, tool.File)))
            {
                CustomTools.Add(tool);
            }
        }
    }

    /// <summary>
    /// The file bytes pass through UnsignViaRsa with the brand public key before parsing; the "as"
    /// cast turns a result of the wrong type into null, while malformed XML makes XmlSerializer
    /// throw InvalidOperationException.
    /// </summary>
    private ToolsDir DeserializeToolsDir(string toolDirXml)
    {
        using MemoryStream stream = new(FileProtectionHelper.UnsignViaRsa(File.ReadAllBytes(toolDirXml), BrandStrings.Oddfs_PublicKey));
        XmlSerializer serializer = new(typeof(ToolsDir));
        return serializer.Deserialize(stream) as ToolsDir;
    }

    /// <summary>
    /// The drive is labelled by its name, then its connection address, then its slave id, e.g. an
    /// unnamed, unconnected drive with slave id 3 gives "Scope (3)".
    /// </summary>
    private string GetTabTitle(string toolName)
    {
        string driveName;
        if (!string.IsNullOrEmpty(Drive.Name))
        {
            driveName = Drive.Name;
        }
        else if (Drive.ConnectionAddress.HasValue)
        {
            driveName = Drive.ConnectionAddress.ToString();
        }
        else
        {
            driveName = Drive.DeviceAddress.SlaveId.ToString();
        }

        return toolName + " (" + driveName + ")";
    }
}
