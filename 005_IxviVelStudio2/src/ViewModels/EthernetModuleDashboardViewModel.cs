/*
 * Backs a dashboard tab for an Ethernet module, keeping a watch list of module parameters and a
 * table of streamed process data in step with the module's online state. The constructor
 * subscribes to module events, fills the watch list and then applies the current online mode.
 * Going online starts a background loop that restarts streaming each second when it has stopped,
 * and starts a parameter monitor for the watch list on the UI thread. Going offline stops the
 * monitor and the stream. Streamed packets arrive in ProcessDataAction, which on the UI thread
 * rebuilds the table from configuration data and writes incoming values into it.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications.Option.Generation_3;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.ViewModels
{
    public partial class EthernetModuleDashboardViewModel : ObservableObject, ITabItem
    {
        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(EthernetModuleDashboardViewModel));
        private readonly IDispatcherService _dispatcherService;
        private readonly IDockLayoutManager _dockLayoutManager;
        private readonly IDrive _drive;
        private readonly IMessageService _messageService;
        private readonly IProgressService _progressService;
        private readonly IViewCloser _viewCloser;
        private ICommand _closeCommand;
        /// <summary>
        /// Cleared only by TidyUp and never set back, so the polling loop ends after its current
        /// one-second wait.
        /// </summary>
        private bool _checkForProcessData = true;
        private Task _checkForProcessDataTask;
        /// <summary>
        /// Null until the first packet carrying configuration arrives, so values received before
        /// then are dropped; it is replaced as a whole each time the table is rebuilt.
        /// </summary>
        private Dictionary<ParameterUid, EthernetModuleProcessData> _moduleProcessDataDict;
        /// <summary>
        /// Created and started when the module goes online; stopped and set to null when it goes
        /// offline or the tab is tidied up.
        /// </summary>
        private IParameterMonitor _watchMonitor;

        [ObservableProperty]
        private string _deviceName;

        [ObservableProperty]
        private EthernetModule _ethernetModule;

        [ObservableProperty]
        private string _imageSource;

        /// <summary>
        /// IsOnline is derived from this value, so a change here must also raise a change
        /// notification for IsOnline.
        /// </summary>
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsOnline))]
        private OnlineMode _onlineMode;

        [ObservableProperty]
        private bool _supportsProcessDataStreaming;

        /// <summary>
        /// The watch list must be filled before HandleOnlineModeChange runs, because going online
        /// copies the current WatchList entries into the new monitor; in the other order the
        /// monitor would start with nothing to watch.
        /// </summary>
        public EthernetModuleDashboardViewModel(IDrive drive, EthernetModule ethernetModule,
            IDockLayoutManager dockLayoutManager, IDispatcherService dispatcherService, IViewCloser viewCloser,
            IProgressService progressService, IMessageService messageService)
        {
            _drive = drive;
            _dockLayoutManager = dockLayoutManager;
            _dispatcherService = dispatcherService;
            _viewCloser = viewCloser;
            _progressService = progressService;
            _messageService = messageService;
            EthernetModule = ethernetModule;
            EthernetModule.OnlineModeChanged += EthernetModule_OnlineModeChanged;
            EthernetModule.ProcessDataStreamCompleted += EthernetModule_ProcessDataStreamCompleted;
            SupportsProcessDataStreaming = EthernetModule.SupportsProcessDataStreaming;
            OnlineMode = ethernetModule.OnlineMode;
            UpdateParametersToMonitor();
            HandleOnlineModeChange();
            DeviceName = "Ethernet module";
        }

        /// <summary>
        /// Cleared and refilled by ProcessDataAction on the UI thread whenever a packet carries
        /// configuration.
        /// </summary>
        public ObservableCollection<EthernetModuleProcessData> ModuleProcessData { get; } = new();

        public ObservableCollection<IParameter> WatchList { get; set; } = new();

        /// <summary>
        /// IDs that the module's parameter manager does not know are skipped, so the list can hold
        /// fewer than six entries.
        /// </summary>
        private void UpdateParametersToMonitor()
        {
            var parameterIdList = new ushort[]
            {
                52022, // “Selected output assemblies”.
                52023, // Module1: Assembly 1,
                52024, // Module 1: Assembly 2,
                52012, // Module 2 selection here so we can be monitoring the value.
                51011, // Ethernet protocol selection.
                51038, // Ethernet Module type.
            };

            foreach (var paramId in parameterIdList)
            {
                var parameter = EthernetModule.ParameterManager.GetParameter(paramId);
                if (parameter is not null)
                {
                    WatchList.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Each pass exits at once if the module is offline, otherwise restarts streaming if it is
        /// not running and waits a second. For example, if the stream drops 2.3 seconds after going
        /// online, the pass at about 3 seconds restarts it. Both the offline exit and the cleared
        /// flag lead to StopCollectingData.
        /// </summary>
        private async Task CheckForProcessData()
        {
            do
            {
                if (!IsOnline)
                {
                    break;
                }

                if (!EthernetModule.IsStreamingProcessData)
                {
                    StartCollectingData();
                }

                await Task.Delay(TimeSpan.FromSeconds(1));
            } while (_checkForProcessData);

            StopCollectingData();
        }

        #region ITabItem Implementation

        public string Title => GetTabTitle();
        public string Description { get; }
        public string FilePath => string.Empty;
        public string ToolTip { get; }
        public string Id { get; set; }
        public bool IsDirty => false;

        public Task<SaveResult> SaveWorkAsync()
        {
            return Task.FromResult(SaveResult.NothingToSave);
        }

        /// <summary>
        /// Streaming itself is not stopped here; the polling loop stops it once it sees the cleared
        /// flag.
        /// </summary>
        public void TidyUp()
        {
            _checkForProcessData = false;
            EthernetModule.OnlineModeChanged -= EthernetModule_OnlineModeChanged;
            if (_watchMonitor?.IsRunning is true)
            {
                // Running on the UI thread because the parameter monitor is not thread safe.
                _dispatcherService.Invoke(() => { _watchMonitor.Stop(); });
                // Cleared so that later checks find no running monitor.
                _watchMonitor = null;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

        #endregion

        #region Properties

        public bool IsOnline => OnlineMode == OnlineMode.Online;

        public string GetTabTitle()
        {
            return "Ethernet module";
        }

        /// <summary>
        /// Only a stream that ended without user action, while the module is still online, is
        /// restarted; one stopped by user action stays stopped.
        /// </summary>
        private void EthernetModule_ProcessDataStreamCompleted(object sender, ProcessDataStreamEndedEventArgs e)
        {
            if (!e.IsStoppedByUserAction && IsOnline)
            {
                StartCollectingData();
            }
        }

        private void EthernetModule_OnlineModeChanged(object sender, OnlineModeChangedEventArgs e)
        {
            OnlineMode = e.Status;
            HandleOnlineModeChange();
        }

        #endregion

        #region Private/Helpers

        /// <summary>
        /// Online starts a new polling task and a new monitor; every other mode stops a running
        /// monitor and streaming.
        /// </summary>
        private void HandleOnlineModeChange()
        {
            switch (OnlineMode)
            {
                case OnlineMode.Online:
                    _checkForProcessDataTask = Task.Run(CheckForProcessData);
                    // Running on the UI thread because the parameter monitor is not thread safe.
                    _dispatcherService.Invoke(() =>
                    {
                        _watchMonitor = EthernetModule.GetParameterMonitor("Ethernet dashboard");
                        _watchMonitor.Start();
                        foreach (var param in WatchList)
                        {
                            _watchMonitor.AddParameter(param);
                        }
                    });
                    break;
                case OnlineMode.Offline:
                case OnlineMode.UnknownState:
                default:
                    if (_watchMonitor?.IsRunning is true)
                    {
                        // Running on the UI thread because the parameter monitor is not thread safe.
                        _dispatcherService.Invoke(() => { _watchMonitor.Stop(); });
                        _watchMonitor = null;
                    }

                    // Called even when nothing is streaming, so going offline always ends with a
                    // stop request.
                    StopCollectingData();
                    break;
            }
        }

        /// <summary>
        /// Configures and starts streaming process data.
        /// Note that this doesn't necessarily begin reading process data immediately.  
        /// </summary>
        private void StartCollectingData()
        {
            if (SupportsProcessDataStreaming)
            {
                EthernetModule.StartStreamingProcessData(ProcessDataAction, CancellationToken.None);
            }
        }

        private void StopCollectingData()
        {
            EthernetModule.StopStreamingProcessData();
        }

        /// <summary>
        /// This is a callback method for receiving process data values.
        /// </summary>
        private void ProcessDataAction(EthernetProcessData obj)
        {
            _dispatcherService.Invoke(() =>
            {
                if (obj.DataCollection is not null)
                {
                    foreach (var processData in obj.DataCollection)
                    {
                        // Values whose module UID has no table entry, or whose entry has no linked
                        // parameter, are ignored.
                        if (_moduleProcessDataDict?.TryGetValue(processData.ModuleUid, out var ethernetModuleProcessData) is true &&
                            ethernetModuleProcessData.LinkedParameter is not null)
                        {
                            // I tried using Value here so the value would be updated on the UI correctly. (It won't work with Raw.)
                            // However it caused main thread blockages when text was being input or output through parameter IOs.
                            // Setting raw only updates the raw value which then in turn updates the UI.  This is more efficient.
                            ethernetModuleProcessData.LinkedParameter.ValueRaw = processData.Value;
                        }
                    }
                }

                // A packet with data but no configuration leaves the existing table as it is.
                if (obj.ConfigCollection is null)
                {
                    return;
                }

                ModuleProcessData.Clear();
                foreach (var moduleProcessDataConfig in obj.ConfigCollection)
                {
                    // Configurations without a parameter ID, with an ID the drive does not know,
                    // or without parameter info are left out of the table.
                    if (moduleProcessDataConfig.ParameterId is null)
                    {
                        continue;
                    }

                    var param = _drive.ParameterManager?.GetParameter(moduleProcessDataConfig.ParameterId);

                    if (param is null)
                    {
                        continue;
                    }

                    if (moduleProcessDataConfig.ParameterInfo is null)
                    {
                        continue;
                    }

                    // The drive's parameter is updated in place with the reported value, units,
                    // limits and defaults, and then a clone goes into the table, so later streamed
                    // values change the clone and not the drive's parameter.
                    param.ValueRaw = moduleProcessDataConfig.ParameterInfo.Current;

                    if (param is RangeParameter rangeParameter)
                    {
                        rangeParameter.DecimalPlaces = moduleProcessDataConfig.ParameterInfo.Precision;
                    }

                    param.Units = DriveDefinitionRepro.GetUnitString(moduleProcessDataConfig.ParameterInfo.UnitsId);
                    param.MinRaw = moduleProcessDataConfig.ParameterInfo.Minimum;
                    param.MaxRaw = moduleProcessDataConfig.ParameterInfo.Maximum;
                    param.FactoryDefaultRaw = moduleProcessDataConfig.ParameterInfo.FactoryDefault;
                    param.UserDefaultRaw = moduleProcessDataConfig.ParameterInfo.UserDefault;
                    var moduleProcessData = new EthernetModuleProcessData(moduleProcessDataConfig.ModuleUid,
                        param.Clone() as IParameter,
                        moduleProcessDataConfig.ParameterNumericRepresentationAsString);
                    ModuleProcessData.Add(moduleProcessData);
                }

                // If two configurations have module UIDs that compare equal, ToDictionary throws.
                _moduleProcessDataDict = ModuleProcessData.ToDictionary(m => m.ModuleUid);
            });
        }

        private async Task Close()
        {
            // IsDirty is always false, so the save step is skipped and Close goes straight to
            // tidying up.
            if (IsDirty)
            {
                var response = await SaveWorkAsync().ConfigureAwait(false);
                if (response is SaveResult.Cancelled or SaveResult.Failed)
                {
                    return;
                }
            }

            TidyUp();
            _viewCloser?.Close(this);
        }

        #endregion
    }
}
