/*
 * Backs a Lua debugging tab whose script runs against a drive through a Lua service. Script text
 * lives in an AvalonEdit document, and each run happens on a worker thread. Printed text, return
 * values and errors are marshalled back through the dispatcher into a shared FlowDocument. The
 * script's globals are mirrored into an observable collection shown by a docked LuaGlobals tool,
 * which is added in the constructor and closed in TidyUp. Drive online/offline events start and
 * stop a parameter monitor, and TidyUp unsubscribes and stops it before the view closes.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Document;
using BelsaBex.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MoonSharp.Interpreter;
using DataType = MoonSharp.Interpreter.DataType;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.Services;
using IxviVelStudio2.Views;
using System.Collections.ObjectModel;

namespace IxviVelStudio2.ViewModels;

public partial class LuaDebugViewModel : ObservableObject, ITabItem
{
    private readonly IDrive _drive;
    private readonly IViewCloser _viewCloser;
    private readonly IDockLayoutManager _dockLayoutManager;
    private ICommand? _closeCommand;
    private readonly IDispatcherService _dispatcher;
    private IMessageService _messageService;
    private IHighlightingDefinition? _highlightingDefinition;
    private readonly ILuaService _luaService;
    [ObservablePropertyAttribute] private TextDocument _document = new(string.Empty);
    [ObservablePropertyAttribute] private string _newGlobalValue;
    [ObservablePropertyAttribute]
    [NotifyPropertyChangedFor(nameof(IsOnline))]
    private OnlineMode _onlineMode;
    private IParameterMonitor? _parameterMonitor;
    [ObservablePropertyAttribute] private FlowDocument _output = new();
    [ObservablePropertyAttribute] private string _performanceLog;
    [ObservablePropertyAttribute] private TablePair? _selectedGlobal;
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("LuaDebugViewModel");

    [ObservablePropertyAttribute] private bool _canRunLua = true;
    
    private LuaGlobals? _luaGlobalsTool;

    public LuaDebugViewModel(IServiceProvider services, IDrive drive)
    {
        // The drive may be null, so every drive interaction below is guarded.
        _drive = drive;
        _viewCloser = services.GetRequiredService<IViewCloser>();
        _dispatcher = services.GetRequiredService<IDispatcherService>();
        _messageService = services.GetRequiredService<IMessageService>();
        _luaService = services.GetRequiredService<ILuaServiceFactory>().GetNewService(true);
        _dockLayoutManager = services.GetRequiredService<IDockLayoutManager>();

        if (_drive != null)
        {
            _luaService.Device = _drive;
            // Applies the drive's current mode immediately before subscribing, so OnlineMode and
            // the parameter monitor match the drive from the start rather than waiting for the
            // first change event.
            Drive_OnlineModeChanged(this, new OnlineModeChangedEventArgs(_drive.OnlineMode));
            _drive.OnlineModeChanged += Drive_OnlineModeChanged;
        }
        // Lua print output is routed into the output pane in orange.
        _luaService.DebugPrint = Print;
        _luaService.PerformanceStatsEnabled = true;
        _luaService.RequireStartAndEndFlagsForXml = false;
        // Populates Globals before the tool window is created, so its view binds to a filled
        // collection.
        UpdateGlobals();
        _luaGlobalsTool = new LuaGlobals();
        _luaGlobalsTool.DataContext = this;
        _dockLayoutManager.AddTool(_luaGlobalsTool);
    }

    public ObservableCollection<TablePair> Globals { get; } = new ObservableCollection<TablePair>();

    public IHighlightingDefinition? HighlightingDefinition
    {
        get
        {
            // Loaded once and cached. If no embedded resource ends with ".Lua.xshd", null is
            // returned and the search is repeated on every later get.
            if (_highlightingDefinition == null)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".Lua.xshd"));
                if (resourceName != null)
                {
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    using (var reader = new XmlTextReader(stream ?? throw new InvalidOperationException()))
                    {
                        var definition = HighlightingLoader.LoadXshd(reader);
                        _highlightingDefinition =
                            HighlightingLoader.Load(definition, HighlightingManager.Instance);
                    }
                }
            }

            return _highlightingDefinition;
        }
    }

    public bool IsOnline => OnlineMode == OnlineMode.Online;

    public string GetTabTitle()
    {
        return this.CreateTabTitle();
    }

    public string Title => this.GetTabTitle();
    public string FilePath { get; }
    public string Description => "Parameter Lua debug";
    public string ToolTip => "This screen is used to debug Lua script in reference to the DDF files";
    public string Id => Description;
    public bool IsDirty => false;

    public Task<SaveResult> SaveWorkAsync()
    {
        // Scripts are saved only through SaveLuaScript, so the tab itself never has pending work.
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        if (_drive != null)
        {
            _drive.OnlineModeChanged -= Drive_OnlineModeChanged;
        }
        StopUpdatingParameters();
        _dockLayoutManager.Close(_luaGlobalsTool);
    }

    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

    [RelayCommand(CanExecute = nameof(CanRunLua))]
    private async Task RunLua()
    {
        // Guards against re-entry while a previous run is still awaiting the worker task.
        if (CanRunLua == false) 
            return;
        try
        {
            CanRunLua = false;
            UpdateGlobals();
            // The text is read here, before Task.Run, so the editor document is only touched from
            // the calling thread.
            var text = Document.Text;
            await Task.Run(() =>
            {
                // Runs on a worker thread. Exceptions thrown there resurface at the await and are
                // handled by the catch blocks below.
                var result = _luaService.RunLuaCode<object>(text, null);
                AddToOutput($"Return value = {result ?? "void"}", Brushes.Cyan);
            });
        }
        catch (InterpreterException e)
        {
            // DecoratedMessage is used for interpreter errors, while other exceptions are printed
            // in full, stack trace included.
            AddToOutput("An error occurred " + e.DecoratedMessage, Brushes.Red);
        }
        catch (Exception e)
        {
            AddToOutput($"{e}", Brushes.Red);
        }
        finally
        {
            // Runs after success or failure, so globals changed by a partial run and the
            // performance figures are still shown, and the run button is re-enabled.
            UpdateGlobals();
            PerformanceLog = _luaService.GetPerformanceStats();
            CanRunLua = true;
        }
    }

    [RelayCommand]
    private void NewLuaScript()
    {
        
    }

    [RelayCommand]
    private void OpenLuaScript()
    {
        var filename = _messageService.ShowFileOpenDialog("lua", "lua file");
        if (string.IsNullOrEmpty(filename))
        {
            return;
        }

        Document.FileName = filename;
        // Setting FileName first lets SaveLuaScript offer the same path as the default.
        Document.Text = File.ReadAllText(filename);
    }

    [RelayCommand]
    private void SaveLuaScript()
    {
        var filename = _messageService.ShowSaveDialog(Document.FileName, "lua", "lua file" );
        if (string.IsNullOrEmpty(filename))
        {
            return;
        }
        File.WriteAllText(filename, Document.Text);
    }

    private void AddToOutput(string s, Brush? foreground)
    {
        // Invoked through the dispatcher because RunLua calls this from a worker thread and
        // FlowDocument must be changed on its owning thread.
        _dispatcher.Invoke(() =>
        {
            var run = new Run(s + "\r");
            if (foreground != null)
            {
                run.Foreground = foreground;
            }

            // All output accumulates as runs in the first block. A new Paragraph is created only
            // when the document is empty, and "\r" separates the entries.
            if (Output.Blocks.Count >= 1)
            {
                if (Output.Blocks.FirstBlock is Paragraph paragraph)
                {
                    paragraph.Inlines.Add(run);
                }
            }
            else
            {
                var paragraph = new Paragraph();
                paragraph.Inlines.Add(run);
                Output.Blocks.Add(paragraph);
            }
        });
    }

    private void Print(string s)
    {
        // Same append logic as AddToOutput, but with a fixed orange foreground for script print
        // output.
        _dispatcher.Invoke(() =>
        {
            var run = new Run(s + "\r")
            {
                Foreground = Brushes.DarkOrange
            };

            if (Output.Blocks.Count >= 1)
            {
                if (Output.Blocks.FirstBlock is Paragraph paragraph)
                {
                    paragraph.Inlines.Add(run);
                }
            }
            else
            {
                var paragraph = new Paragraph();
                paragraph.Inlines.Add(run);
                Output.Blocks.Add(paragraph);
            }
        });
    }

    [RelayCommand]
    private void ClearOutput()
    {
        Output.Blocks.Clear();
    }

    [RelayCommand]
    private void Update()
    {
        if (SelectedGlobal == null)
            return;

        var dynValue = SelectedGlobal.Value.Value;

        // A value is written only when the parsed type matches the global's current Lua type. For
        // example, "5" parses as a decimal, so it updates a number global, but it is ignored for a
        // string global because the string branch is never reached. Text like "true" fails the
        // decimal parse and is tried as a bool next.
        if (decimal.TryParse(NewGlobalValue, out decimal dValue))
        {
            if (dynValue.Type == DataType.Number)
            {
                _luaService.UpdateGlobal(SelectedGlobal.Value.Key.String, dValue);
            }
        }
        else if (bool.TryParse(NewGlobalValue, out bool bValue))
        {

            if (dynValue.Type == DataType.Boolean)
            {
                _luaService.UpdateGlobal(SelectedGlobal.Value.Key.String, bValue);
            }

        } else if ( dynValue.Type == DataType.String)
        {
            _luaService.UpdateGlobal(SelectedGlobal.Value.Key.String, NewGlobalValue);
        }

        // Rebuilds the list so the grid shows the value the service now holds.
        UpdateGlobals();
    }

    private void UpdateGlobals()
    {
        // The collection is cleared first, so it stays empty when the service is not the concrete
        // LuaService that exposes ScriptGlobals.
        Globals.Clear(); 
        if (_luaService is LuaService luaService) 
        {
            foreach (var pair in luaService.ScriptGlobals)
            {
                Globals.Add(pair);
            }
        }
    }

    private void Drive_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs args)
    {
        // Setting OnlineMode also raises change notification for IsOnline.
        OnlineMode = args.Status;
        if (IsOnline)
        {
            if (_drive == null)
            {
                Log.LogDebug("LuaDebug drive is null?");
                return;
            }
            // A fresh monitor is requested on every transition to online, and the handler is
            // attached after Start.
            _parameterMonitor = _drive.GetParameterMonitor("LuaDebug");
            _parameterMonitor.Start();
            _parameterMonitor.ParameterValueChanged += ParameterMonitor_ParameterValueChanged;
        }
        else
        {
            StopUpdatingParameters();
        }
    }

    private void StopUpdatingParameters()
    {
        // The null check makes this safe to call repeatedly, for example from both the offline
        // transition and TidyUp. Nulling the field lets the next online transition create a new
        // monitor.
        if (_parameterMonitor != null)
        {
            _parameterMonitor.Stop();
            _parameterMonitor.ParameterValueChanged -= ParameterMonitor_ParameterValueChanged;
            _parameterMonitor = null;
        }
    }

    private void ParameterMonitor_ParameterValueChanged(object? sender, ParameterChangedEventArgs e)
    {
        var status = e.Value.IsStatusOk;
    }

    private async Task Close()
    {
        var result = await SaveWorkAsync();
        // SaveWorkAsync always reports NothingToSave here, so the close always proceeds to TidyUp
        // before the view is removed.
        if (result is not (SaveResult.AllFilesSaved or SaveResult.NothingToSave)) return;
        TidyUp();
        _viewCloser.Close(this);
    }
}
