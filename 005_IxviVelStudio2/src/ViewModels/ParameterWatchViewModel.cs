/*
 * Keeps a list of drive parameters to watch and a parameter monitor that polls them at a chosen
 * priority while the drive is online. The constructor subscribes to drive events and messenger
 * messages. Going online builds and starts a new monitor and feeds it the whole list; Connecting
 * or Offline stops and drops it. Parameters come from the search box or from AddParameterToWatch
 * messages and go into the list, and into the monitor if one exists. OnClosing undoes the
 * subscriptions and stops the monitor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Messages;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.UserControls;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace IxviVelStudio2.ViewModels {
    public partial class ParameterWatchViewModel : ObservableObject, ITool {
        /// <summary>
        /// Updated only by IsComparingToUserDefaultsChanged messages through the messenger.
        /// </summary>
        [ObservableProperty]
        private bool _isComparingToUserDefault;
        /// <summary>
        /// Selects the monitor name and decides which AddParameterToWatch messages this instance
        /// accepts.
        /// </summary>
        private readonly bool _isChart;
        /// <summary>
        /// Each entry must have a matching branch in GetPriority, otherwise choosing it throws
        /// ArgumentException.
        /// </summary>
        public string[] UpdateRates { get; } = new string[] {
            AppStrings.Update_VerySlow,
            AppStrings.Update_Slow,
            AppStrings.Update_Normal,
            AppStrings.Update_Fast,
            AppStrings.Update_VeryFast };


        /// <summary>
        /// Changing this also raises change notification for IsOnline.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOnline))]
        OnlineMode _onlineMode;
        [ObservableProperty]
        ValueWrapper _parameterSearchInfo;
        [ObservableProperty]
        IParameter _parameterToAdd;
        /// <summary>
        /// Starts at Fast, which GetPriority maps to ParameterPriority.High.
        /// </summary>
        [ObservableProperty]
        private string _selectedPriority = AppStrings.Update_Fast;

        /// <summary>
        /// Cached result of GetPriority(SelectedPriority), passed to every AddParameter call so
        /// each added parameter uses the current rate.
        /// </summary>
        ParameterPriority _priority;

        public ObservableCollection<IParameter> WatchList { get; set; } = new();
        /// <summary>
        /// Null until the drive reports OnLine; replaced by a fresh monitor on each OnLine and set
        /// back to null when stopped.
        /// </summary>
        IParameterMonitor? _watchMonitor;
        /// <summary>
        /// Commands cast each item to Parameter, so the selection must contain Parameter instances.
        /// </summary>
        [ObservableProperty]
        IList _watchSelectedParameters;
        [ObservableProperty]
        ICommand _goOnlineCommand;
        [ObservableProperty]
        ICommand _goOfflineCommand;

        protected readonly IMessageService _messageService;
        private readonly IDispatcherService _dispatcher;
        private readonly IDockLayoutManager _dockLayoutManager;

        /// <summary>
        /// Public constructor so that the class can be mocked for ViewModel unit testing
        /// https://stackoverflow.com/questions/3012109/how-to-use-moq-with-unit-test-on-a-class-with-virtual-methods
        /// </summary>
        public ParameterWatchViewModel(
                IMessageService messageService,
                IDispatcherService dispatcherService,
                IDockLayoutManager dockLayoutManager,
                IDrive drive,
                bool isChart = false) {

            _messageService = messageService;
            _dispatcher = dispatcherService;
            _dockLayoutManager = dockLayoutManager;
            _isChart = isChart;


            Drive = drive;
            Drive.FirmwareUpdated += Drive_FirmwareUpdated;

            GoOnlineCommand = new AsyncRelayCommand(async () => {
                try {
                    await Drive.GoOnLine().ConfigureAwait(false);
                } catch (Exception) {
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToReconnect, AppStrings.ErrorCaption);
                }
            });

            GoOfflineCommand = new AsyncRelayCommand(async () => {
                try {
                    await Drive.GoOffLine().ConfigureAwait(false);
                } catch (Exception) {
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToGoOffline, AppStrings.ErrorCaption);
                }
            });

            // Replays the drive's current mode before subscribing so OnlineMode and the monitor
            // match the drive at once; if the drive is already online the monitor starts here with
            // an empty list.
            Drive_OnlineModeChanged(this, new OnlineModeChangedEventArgs(Drive.OnlineMode));

            Drive.OnlineModeChanged += Drive_OnlineModeChanged;
            _priority = GetPriority(SelectedPriority);

            WeakReferenceMessenger.Default.Register<AddParameterToWatch>(this, AddNewParametersHandler);
            WeakReferenceMessenger.Default.Register<IsComparingToUserDefaultsChanged>(this, IsComparingToUserDefaultsChangedHandler);

            // Syncs ParameterToAdd with ParameterSearchInfo; later changes are synced by
            // OnParameterSearchInfoChanged.
            FindParameter();
        }

        /// <summary>
        /// WatchList is a bound ObservableCollection, so the rebuild is run through the dispatcher
        /// rather than on the thread that raised the event.
        /// </summary>
        private void Drive_FirmwareUpdated(object sender, FirmwareUpdatedEventArgs e) {
            _dispatcher.Invoke(RefreshParameters);
        }

        private void RefreshParameters() {
            // Snapshot of each watched parameter's identifier, using BulkTransferUid when it is
            // not null and ObjectId otherwise, taken before the list is cleared.
            ObjectIdentifier[] temp = WatchList.Select(x => (ObjectIdentifier)x.BulkTransferUid! ?? x.ObjectId!).ToArray();
            WatchList.Clear();
            foreach (ObjectIdentifier parameterGuid in temp) {
                IParameter? p = null;
                // Linear search of the drive's current parameters, matching either identifier; the
                // first match wins, and identifiers with no match are dropped from the watch list.
                foreach (IParameter guidParameter in Drive.ParameterManager.Parameters) {
                    if ((ObjectIdentifier)guidParameter.BulkTransferUid! == parameterGuid) {
                        p = guidParameter;
                        break;
                    }
                    if (guidParameter.ObjectId! == parameterGuid) {
                        p = guidParameter;
                        break;
                    }
                }

                if (p is not null) {
                    WatchList.Add(p);
                }
            }

            // Replaying Connecting then OnLine stops the old monitor, which still holds the
            // parameter objects from before the update, and starts a new one fed from the rebuilt
            // list.
            if (Drive.OnlineMode == OnlineMode.OnLine) {
                Drive_OnlineModeChanged(this, new OnlineModeChangedEventArgs(OnlineMode.Connecting));
                Drive_OnlineModeChanged(this, new OnlineModeChangedEventArgs(OnlineMode.OnLine));
            }
        }

        public IDrive Drive { get; }
        public bool IsOnline => OnlineMode == OnlineMode.OnLine;

        private void IsComparingToUserDefaultsChangedHandler(object recipient, IsComparingToUserDefaultsChanged message) {
            IsComparingToUserDefault = message.IsComparingToUserDefaults;
        }

        private void FindParameter() {
            ParameterToAdd = ParameterSearchInfo?.Parameter;
        }

        [RelayCommand]
        private void AddParameterToLoop() {
            if (ParameterToAdd is not null) {//A Particular parameter is there in searchBox.
                // Duplicate check uses Equals, so an equal parameter is not added twice.
                if (!WatchContains(ParameterToAdd)) {
                    WatchList.Add(ParameterToAdd);//Add to Watch List
                    // When offline only the list changes; the next OnLine adds every list entry to
                    // the new monitor.
                    _watchMonitor?.AddParameter(ParameterToAdd, _priority);
                } else {//Select the Parameter if it is already added to the Watch list.
                    WatchSelectedParameters = new List<IParameter>() { ParameterToAdd };
                }
            }
        }


        /// <summary>
        /// Maps a display string from UpdateRates to a monitor priority, for example Update_Normal
        /// to ParameterPriority.Normal; any other string throws.
        /// </summary>
        private static ParameterPriority GetPriority(string value) {
            if (value == AppStrings.Update_VerySlow) {
                return ParameterPriority.BackgroundVerySlow;
            } else if (value == AppStrings.Update_Slow) {
                return ParameterPriority.BackgroundSlow;
            } else if (value == AppStrings.Update_Normal) {
                return ParameterPriority.Normal;
            } else if (value == AppStrings.Update_Fast) {
                return ParameterPriority.High;
            } else if (value == AppStrings.Update_VeryFast) {
                return ParameterPriority.RealTime;
            } else {
                throw new ArgumentException($"Invalid update rate: {value}", nameof(value));
            }
        }

        /// <summary>
        /// Event Handler for the online mode change event
        /// </summary>
        private void Drive_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs args) {
            // Set first so IsOnline is already updated when the monitor is created or stopped.
            OnlineMode = args.Status;

            switch (args.Status) {
                case OnlineMode.OnLine:
                    // A new monitor is created on every OnLine, named by whether this is the chart
                    // instance.
                    _watchMonitor = Drive.GetParameterMonitor(_isChart ? "Parameter watch chart" : "Parameter watch monitor");
                    _watchMonitor.Start();

                    //add the watch parameters
                    //we iterate over the watch list rather than the parameters because the user will need to stop watching a list that can span drives.
                    foreach (IParameter watchParameter in WatchList) {
                        _watchMonitor.AddParameter(watchParameter, _priority);
                    }
                    break;
                case OnlineMode.Connecting:
                case OnlineMode.Offline:
                    // Only a running monitor is stopped and cleared; a monitor that is not running
                    // stays referenced.
                    if (_watchMonitor?.IsRunning == true) {
                        // stop the parameter updates
                        _watchMonitor.Stop();
                        _watchMonitor = null;
                    }
                    break;
                default:
                    break;
            }
        }

        [RelayCommand]
        private void SetParameterToDefaultValue() {
            if (WatchSelectedParameters?.Count > 0) {
                // The foreach cast throws InvalidCastException if any selected item is not a
                // Parameter; read-only parameters are skipped.
                foreach (Parameter p in WatchSelectedParameters) {
                    if (!p.IsReadOnly) {
                        // The first argument is false here and true in
                        // SetParameterToUserDefaultValue, which is the only difference between the
                        // two commands.
                        p.SetParameterToDefault(false, true);
                    }
                }
            }
        }

        [RelayCommand]
        private void SetParameterToUserDefaultValue() {
            if (WatchSelectedParameters?.Count > 0) {
                foreach (Parameter p in WatchSelectedParameters) {
                    if (!p.IsReadOnly) {
                        p.SetParameterToDefault(true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reached through TidyUp and Close; it is safe to repeat because the monitor is
        /// null-checked and removing handlers or unregistering again has no effect.
        /// </summary>
        public void OnClosing() {
            if (_watchMonitor is not null) {
                if (_watchMonitor.IsRunning) {
                    // stop the parameter updates
                    _watchMonitor.Stop();
                }
                _watchMonitor = null;
            }

            // Drive events are unsubscribed so a closed instance no longer reacts to the drive.
            Drive.FirmwareUpdated -= Drive_FirmwareUpdated;
            Drive.OnlineModeChanged -= Drive_OnlineModeChanged;

            WeakReferenceMessenger.Default.Unregister<AddParameterToWatch>(this);
            // Monitor is being closed so stop the IsComparingToUserDefaults application.
            WeakReferenceMessenger.Default.Unregister<IsComparingToUserDefaultsChanged>(this);
        }

        /// <summary>
        /// Provided so that this code can be unit tested.
        /// //https://www.thecodebuzz.com/test-weakreferencemessenger-message-handling-csharp-mvvm-toolkit/
        /// </summary>
        internal virtual void AddNewParametersHandler(object recipient, AddParameterToWatch message) {
            // Three filters apply in order: chart flag, drive GUID, then a non-empty selection.
            if (message.IsForChart != _isChart) {
                // this handles a race condition in SciCharts where the JMW could receive a message to add parameters meant for the charts.
                return;
            }
            if (!message.DriveGuid.Equals(Drive.GuidString)) {
                // not the message for this Drive.
                return;
            }
            if (message.Value.Count > 0) {
                //User has selected parameters to add to watch.
                foreach (object? selection in message.Value) {
                    // Only Parameter instances are added; other selection objects are ignored.
                    if (selection is Parameter p) {
                        if (!WatchContains(p)) {
                            // If the list already contains the parameter, nothing to do.
                            WatchList.Add(p);
                            _watchMonitor?.AddParameter(p, _priority);
                        }
                    }
                }
            }
        }

        [RelayCommand]
        private void RemoveFromWatchList() {
            if (WatchSelectedParameters?.Count > 0) {
                // The selection is copied to an array first so the loop is not affected if the
                // selection changes while items leave WatchList; CopyTo throws if an item is not a
                // Parameter.
                var tempList = new Parameter[WatchSelectedParameters.Count];
                WatchSelectedParameters.CopyTo(tempList, 0); // tempList is used to copy the Parameter in SelectedParametersList.

                for (int i = 0; i < tempList.Length; i++) {
                    Parameter p = tempList[i];
                    RemoveFromWatch(p);
                    // The monitor is keyed by the same identifier rule as RefreshParameters:
                    // BulkTransferUid if not null, else ObjectId.
                    _watchMonitor?.RemoveParameter((ObjectIdentifier)p.BulkTransferUid! ?? p.ObjectId!);
                }
            }
        }

        private bool WatchContains(IParameter p) {
            return WatchList.Any(pWithColour => pWithColour.Equals(p));
        }

        /// <summary>
        /// Removes only the first entry equal to p; if none matches, nothing happens.
        /// </summary>
        private void RemoveFromWatch(Parameter p) {
            int parameterIndex = -1;
            for (int loop = 0; loop < WatchList.Count; loop++) {
                if (WatchList[loop].Equals(p)) {
                    parameterIndex = loop;
                    break;
                }
            }

            if (parameterIndex >= 0) {
                WatchList.RemoveAt(parameterIndex);
            }
        }

        public string Title { get; set; } = null!;
        public string Id { get; set; } = null!;

        public Task<SaveResult> SaveWorkAsync() {
            // This tool has no persistent state, so it always reports nothing to save.
            return Task.FromResult(SaveResult.NothingToSave);
        }

        public void TidyUp() {
            OnClosing();
        }

        private RelayCommand _closeCommand = null!;
        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??= new RelayCommand(Close);

        private void Close() {
            // Monitor and subscriptions are released before the dock layout removes the tool.
            TidyUp();
            _dockLayoutManager.Close(this);
        }

        public ToolLocation DefaultLocation => ToolLocation.Bottom;

        partial void OnParameterSearchInfoChanged(ValueWrapper value) {
            FindParameter();
        }

        partial void OnSelectedPriorityChanged(string value) {
            // The new priority is applied to parameters already in the monitor, and _priority is
            // used for later adds.
            _priority = GetPriority(value);
            _watchMonitor?.UpdateAllPriorities(_priority);
        }
    }
}
