/*
 * Hosts a block-diagram layout editor tab: the constructor builds a Lua service and a
 * BlockDiagramSystemView, and nearly every command simply forwards to that view. Files move as
 * XML, with OpenFrom deserializing a StorableBlockDiagramLayout into the view and SaveView storing
 * the view's DiagramSystem back to CurrentFilePath. Events from the view keep error display and
 * undo/redo availability in step, and Close calls TidyUp before the view closer removes the tab.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.FileUtilities;
using BelsaBex.Logging;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Storage;
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Wpf.Ui.Appearance;
using Color = System.Windows.Media.Color;
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2.Project;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace IxviVelStudio2.ViewModels;

public partial class BlockDiagramLayoutViewModel : ObservableObject, ITabItem
{
    /// <summary>
    /// Choices offered for the canvas paper size; the constructor selects the first entry, A4
    /// portrait, as the default.
    /// </summary>
    public List<PaperSize> PaperSizes { get; } = new()
    {
        new PaperSize { Size = CanvasSize.A4Portrait, Name = AppStrings.A4Portrait },
        new PaperSize { Size = CanvasSize.A4Landscape, Name = AppStrings.A4Landscape },
        new PaperSize { Size = CanvasSize.A3Portrait, Name = AppStrings.A3Portrait },
        new PaperSize { Size = CanvasSize.A3Landscape, Name = AppStrings.A3Landscape },
        new PaperSize { Size = CanvasSize.Custom, Name = AppStrings.Custom }
    };
    
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(BlockDiagramLayoutViewModel));

    private readonly IMessageService _messageService;
    private readonly IViewCloser _viewCloser;

    /// <summary>
    /// Created lazily on the first read of CloseCommand, so every read returns the same command
    /// instance.
    /// </summary>
    private AsyncRelayCommand _closeCommand;

    [ObservableProperty]
    private string _header;
    [ObservableProperty]
    private BlockLibrary _library;
    [ObservableProperty]
    private ILuaService _luaService;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOnline))]
    private OnlineMode _onlineMode;
    [ObservableProperty]
    private PaperSize _selectedPaperSize;
    [ObservableProperty]
    private bool _showDebugOptions;
    [ObservableProperty]
    private BlockDiagramSystemView _systemView;
    
    private IZoomHandler _zoomHandler;
    
    public string CurrentFilePath { get; set; } = string.Empty;

    /// <summary>
    /// Reads and writes go straight to SystemView, so this must not be used before the constructor
    /// has assigned SystemView.
    /// </summary>
    public string ImageLocationPath
    {
        get => SystemView.ImagePath;
        set => SystemView.ImagePath = value;
    }

    /// <summary>
    /// Order matters here: LuaService must exist before SystemView is built with it, and SystemView
    /// must exist before SelectedPaperSize and ImageLocationPath are set, because both go through
    /// it.
    /// </summary>
    public BlockDiagramLayoutViewModel(IDrive drive, 
                                       IMessageService messageService, 
                                       IViewCloser viewCloser,
                                       ILuaServiceFactory luaServiceFactory, 
                                       IDispatcherService dispatchService,
                                       BlockLibrary library, 
                                       IClipboardService clipboardService, 
                                       IKeyBoardService keyBoardService)
    {
        LuaService = luaServiceFactory.GetNewService(false);
        // The as cast leaves Device null when the drive does not implement IDevice.
        LuaService.Device = drive as IDevice;
        Library = library;
        SystemView = new(AppStrings.Main, library.FindSimpleBlock, LuaService, clipboardService, keyBoardService);
        SystemView.Changed += SystemView_Changed;
        SystemView.SimulationStateChanged += SystemView_SimulationStateChanged;
        SystemView.UndoRedoAvailabilityChanged += SystemView_UndoRedoAvailabilityChanged;
        // Setting this runs OnSelectedPaperSizeChanged, which changes a diagram only if the new
        // view already has one selected.
        SelectedPaperSize = PaperSizes.First();
        ImageLocationPath = OptiToolDirectories.ImagesPath;
        _messageService = messageService;
        _viewCloser = viewCloser;
        ApplicationThemeManager.Changed += ApplicationThemeManagerOnChanged;
    }
    
    /// <summary>
    /// Used as CanExecute predicates for Undo and Redo; they raise no change notification, so the
    /// availability handler refreshes both commands itself.
    /// </summary>
    public bool CanUndo { get; set; }
    public bool CanRedo { get; set; }
    public string Title => this.GetTabTitle(); 
    public string FilePath { get; } = string.Empty;
    public string Description { get; set; } = string.Empty; 
    public string Id { get; set; } = string.Empty;
    public bool IsDirty => false;
    public string ToolTip => "";
    public Task<SaveResult> SaveWorkAsync() => Task.FromResult(SaveResult.NothingToSave);

    public void TidyUp()
    {
        // Undoes the theme subscription made in the constructor before the view is disposed.
        ApplicationThemeManager.Changed -= ApplicationThemeManagerOnChanged;
        SystemView.Dispose();
    }
    
    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

    public bool IsOnline => OnlineMode == OnlineMode.Online;

    public string GetTabTitle() => this.CreateTabTitle();

    /// <summary>
    /// Errors are hidden while a simulation runs and shown again when it stops; the Changed handler
    /// applies the same rule after edits.
    /// </summary>
    private void SystemView_SimulationStateChanged(object sender, SimulationStateChangedEventArgs e)
    {
        SystemView.ShowErrors = !SystemView.IsSimulationRunning;
    }

    [RelayCommand]
    private void StartLua() => SystemView.StartSimulation();
    [RelayCommand]
    private void StopLua() => SystemView.StopSimulation();

    private void SystemView_Changed(object sender, EventArgs e)
    {
        SystemView.ShowErrors = !SystemView.IsSimulationRunning;
    }
    private void ApplicationThemeManagerOnChanged(ApplicationTheme applicationTheme, Color accent)
    {
    }
    [RelayCommand] private void ZoomIn() => SystemView.SelectedDiagram?.ZoomIn();
    [RelayCommand] private void ZoomOut() => SystemView.SelectedDiagram?.ZoomOut();
    /// <summary>
    /// The null-conditional calls make these sizing commands do nothing while no zoom handler is
    /// set.
    /// </summary>
    [RelayCommand] private void SizeCanvasToFit() => _zoomHandler?.SizeToFit();
    [RelayCommand] private void SizeCanvasToFitWidth() => _zoomHandler?.SizeToWidth();
    [RelayCommand] private void SizeCanvasToFitHeight() => _zoomHandler?.SizeToHeight();
    
    private async Task Close()
    {
        if (IsDirty)
        {
            var result = await SaveWorkAsync();

            // A cancelled or failed save stops the close, so the tab stays open and nothing is
            // tidied up.
            if (result is SaveResult.Cancelled or SaveResult.Failed)
                return;
        }

        // TidyUp removes the ApplicationThemeManager subscription and disposes the SystemView
        // before the view closer removes the tab.
        TidyUp();
        _viewCloser.Close(this);
    }
    
    [RelayCommand]
    private void OpenFile()
    {
        var openFileDialog = new OpenFileDialog
        {
            CheckFileExists = true,
            Multiselect = false,
            Filter = "xml | *.xml"
        };

        // ShowDialog returns bool?, so both false and null count as cancel.
        if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
        {
            // Starts in the chosen file's folder; cancelling keeps the current ImageLocationPath.
            var openFolderDialog = new OpenFolderDialog
            {
                InitialDirectory = new FileInfo(openFileDialog.FileName).Directory?.FullName,
                Multiselect = false,
                Title = "Select the images folder for this view. Pressing cancel will leave the last used folder"
            };

            if (openFolderDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                // The image folder changes before the layout is parsed, so it stays changed even
                // if loading then fails.
                ImageLocationPath = openFolderDialog.FolderName;
            };

            // Errors from reading or deserializing the file are logged and shown to the user
            // instead of being passed up to the command.
            try
            {
                OpenFrom(openFileDialog.FileName);
            }
            catch (Exception exception)
            {
                Log.LogError(exception, "Failed to parse");
                _messageService.ShowErrorAsync(exception.Message, AppStrings.ErrorCaption);
            }
        }
    }

    public void OpenFrom(string filePath)
    {
        // The path is recorded only after the layout has loaded, so a failed load does not
        // redirect a later Save to this file.
        using MemoryStream memoryStream = new(File.ReadAllBytes(filePath));

        // XmlSerializer throws on malformed XML, and that reaches the caller's catch; a result of
        // another type returns without touching the view or CurrentFilePath.
        if (new XmlSerializer(typeof(StorableBlockDiagramLayout)).Deserialize(memoryStream) is not StorableBlockDiagramLayout loaded)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
            return;
        }

        // Rebuilds the system with the same block lookup and Lua service that the constructor gave
        // SystemView.
        var system = loaded.Create(Library.FindSimpleBlock, LuaService);
        SystemView.Load(system);
        CurrentFilePath = filePath;
    }
    
    [RelayCommand]
    public void Save()
    {
        // Only the first save of an untitled layout asks for a path; after that, saves overwrite
        // CurrentFilePath without asking.
        if (string.IsNullOrEmpty(CurrentFilePath))
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "IxviVel Pro Layout (*.xml)|*.xml",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                FileName = "Untitled"
            };

            if(saveFileDialog.ShowDialog() == true)
            {
                CurrentFilePath = saveFileDialog.FileName;
            }
            else
            {
                // Cancelling the dialog leaves CurrentFilePath empty and writes nothing.
                return;
            }
        }

        SaveView();
    }

    [RelayCommand]
    private void SaveView()
    {
        StorableBlockDiagramLayout layout = new();
        layout.Store(SystemView.DiagramSystem);
        byte[] layoutBytes = new XmlDataProcessor().SerializeXmlData(layout, true);
        // Replaces any existing file at that path completely.
        File.WriteAllBytes(CurrentFilePath, layoutBytes);
    }

    [RelayCommand]
    private void CreateDiagram()
    {
        SystemView.New();
    }

    /// <summary>
    /// Copies the view's undo/redo state into CanUndo and CanRedo, then asks both commands to
    /// re-query CanExecute so bound buttons enable or disable.
    /// </summary>
    private void SystemView_UndoRedoAvailabilityChanged(object sender, UndoRedoAvailabilityEventArgs e)
    {
        CanUndo = e.CanUndo;
        CanRedo = e.CanRedo;
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        SystemView.Undo();
    }

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        SystemView.Redo();
    }

    [RelayCommand]
    private void Copy()
    {
        SystemView.Copy();
    }

    [RelayCommand]
    private void Paste()
    {
        SystemView.Paste();
    }

    [RelayCommand]
    private void NewDiagram()
    {
        SystemView.AddDiagram();
    }

    [RelayCommand]
    private void RemoveDiagram()
    {
        // Only state-machine diagrams can be removed; with no selection or any other diagram type
        // this does nothing.
        if (SystemView.SelectedDiagram?.DiagramType == DiagramType.StateMachine)
        {
            SystemView.RemoveDiagram(SystemView.SelectedDiagram);
        }
    }

    /// <summary>
    /// Runs after the generated property setter stores the new value, and applies the size to the
    /// selected diagram only; other diagrams keep their own paper size.
    /// </summary>
    partial void OnSelectedPaperSizeChanged(PaperSize value)
    {
        var canvas = SystemView.SelectedDiagram;
        if (canvas == null)
            return;

        canvas.PaperSize = value.Size;
    }
}
