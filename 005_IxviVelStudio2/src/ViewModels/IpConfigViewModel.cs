/*
 * View model for a tab that scans the network for HICP and EtherNet/IP modules and lists them for
 * selection. The constructor subscribes to the static Module.DiscoveredModule event and to
 * messenger messages, then starts a scan at once. Each discovered module is added to Modules
 * through the dispatcher. A scan clears the list, runs a timed progress estimate alongside the
 * scan, and then removes EtherNet/IP entries whose MAC matches an HICP entry, keeping them in
 * _modulesRemoved. When the matching HICP module is selected, a clone of the removed entry is
 * handed to ModuleViewModel. TidyUp undoes the constructor's subscriptions, and Close calls it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelsaBex.Communications;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using FieldBus.Modules;
using IxviVelStudio2.Messages;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IxviVelStudio2.ViewModels
{
    public partial class IpConfigViewModel : ObservableObject, ITabItem
    {
        public static readonly string TabId = "IpConfig";

        public ObservableCollection<Module> Modules { get; } = new ObservableCollection<Module>();
        /// <summary>
        /// Holds the EtherNet/IP entries dropped after the last scan because an HICP entry had the
        /// same MAC; it is refilled after every scan and read by OnSelectedModuleChanged.
        /// </summary>
        private readonly List<Module> _modulesRemoved = [];
        public string Description { get; } = string.Empty;
        public string ToolTip { get; } = string.Empty;
        private readonly IDispatcherService _dispatcherService;
        private readonly IMessageService _messageService;
        private readonly IProgress<ProgressModel> _progress;
        private readonly IProgressService _progressService;
        private readonly IViewCloser _viewCloser;
        [ObservableProperty] private bool _isBusy;
        /// <summary>
        /// This is false while a scan runs; its change handler sets IsBusy to the opposite value
        /// and broadcasts the new value.
        /// </summary>
        [ObservableProperty] private bool _isScanAvailable = true;
        [ObservableProperty][NotifyPropertyChangedFor(nameof(ModuleViewVisibility))] private Module? _selectedModule;
        [ObservableProperty] private Visibility _noModulesFoundVis = Visibility.Collapsed;
        private RelayCommand _closeCommand;

        public IpConfigViewModel(IDispatcherService dispatcherService, IViewCloser viewCloser, IProgressService progressService, IMessageService messageService)
        {
            _dispatcherService = dispatcherService;
            _viewCloser = viewCloser;
            _progressService = progressService;
            _messageService = messageService;

            // Progress<T> posts each Report to the synchronization context captured here, so
            // reports from the thread-pool loop in UpdateProgress reach Progress_ProgressChanged
            // on the constructing thread.
            _progress = new Progress<ProgressModel>(Progress_ProgressChanged);

            // The event is static, so this subscription keeps the instance reachable until TidyUp
            // removes it.
            Module.DiscoveredModule += Module_DiscoveredModule;

            WeakReferenceMessenger.Default.Register<DeselectModule>(this, DeselectModuleHandler);

            // Each RescanRequest starts a new scan without awaiting it.
            WeakReferenceMessenger.Default.Register<RescanRequest>(this, (_, _) =>
            {
                _ = ScanForModulesAsync();
            });

            ModuleViewModel = new ModuleViewModel(_messageService);

            _ = ScanForModulesAsync();
        }

        public Visibility ModuleViewVisibility => (SelectedModule is not null) ? Visibility.Visible : Visibility.Collapsed;
        public ModuleViewModel ModuleViewModel { get; } = default!;
        #region ITabItem
        public string Title => this.GetTabTitle();
        public string FilePath => string.Empty;
        public string Id => TabId;
        public bool IsDirty => false;

        public Task<SaveResult> SaveWorkAsync()
        {
            return Task.FromResult(SaveResult.NothingToSave);
        }

        /// <summary>
        /// Reverses the constructor's event and messenger registrations.
        /// </summary>
        public void TidyUp()
        {
            Module.DiscoveredModule -= Module_DiscoveredModule;
            ModuleViewModel.TidyUp();

            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        public ICommand CloseCommand => _closeCommand ??= new RelayCommand(Close);
        public OnlineMode OnlineMode => OnlineMode.Disconnected;
        public bool IsOnline => false;

        public string GetTabTitle()
        {
            return AppStrings.IpConfig;
        }
        #endregion


        private void DeselectModuleHandler(object recipient, DeselectModule message) => SelectedModule = null;
        /// <summary>
        /// Finished reports are not forwarded here; the finally block in UpdateProgress resets the
        /// progress service instead.
        /// </summary>
        private void Progress_ProgressChanged(ProgressModel model)
        {
            if (!model.IsFinished)
            {
                _progressService.ShowProgress = true;
                _progressService.UpdateProgress(model);
            }
        }
        // Simple approximation of scan progress
        private async Task UpdateProgress()
        {
            ProgressModel model = new()
            {
                Current = 0,
                Minimum = 0,
                Maximum = 100,
                IsFinished = false,
                IsIndeterminate = false
            };
            try
            {
                int scanTime = Module.Timeout;
                Stopwatch sWatch = new();
                sWatch.Start();

                // The loop runs until the module timeout elapses. For example, with scanTime 3000
                // at 1500 ms, progress is 150000 / 3000 = 50. Only multiples of 10 update Current,
                // so the bar moves in 10% steps, and other passes re-report the last value.
                while (sWatch.ElapsedMilliseconds < scanTime)
                {
                    // The loop stops early once the scan completion sets IsScanAvailable back to
                    // true.
                    if (IsScanAvailable)
                    {
                        return;
                    }
                    int progress = (int)((sWatch.ElapsedMilliseconds * 100L) / scanTime);
                    if (progress % 10 == 0) // avoid jitter
                    {
                        model.Current = progress;
                    }
                    _progress.Report(model);
                    await Task.Delay(1);
                }

                model.Current = 100;
                model.IsFinished = true;
                _progress.Report(model);
                sWatch.Stop();
            }
            catch
            {
                // Any exception is swallowed and only written to debug output.
                Debug.WriteLine("IpConfigViewModel: failed to complete the operation.");
            }
            finally
            {
                // The reset runs on every exit path, including the early return.
                _progressService.Reset();
            }
        }
        /// <summary>
        /// The add goes through the dispatcher, so the bound collection changes on the dispatcher
        /// thread whichever thread raises the event.
        /// </summary>
        private void Module_DiscoveredModule(Module module) => _dispatcherService.Invoke(() => Modules.Add(module));
        [RelayCommand]
        private async Task ScanForModulesAsync()
        {
            // Setting IsScanAvailable to false here, before UpdateProgress starts, keeps its loop
            // from returning immediately.
            _dispatcherService.Invoke(() =>
            {
                Modules.Clear();
                IsScanAvailable = false;
                SelectedModule = null;
                NoModulesFoundVis = Visibility.Collapsed;
            });

            // Disposal at the end of the method restores the cursor after the scan and the
            // filtering.
            using var waitCursor = new OverrideCursor(Cursors.Wait);
            string idInSettings = "{5B761867-B05C-49F1-987E-2A8CEAAC81D1}";
            string nic = string.Empty;

            // If a controller with this fixed id is present, its id is passed to the scan;
            // otherwise nic stays empty.
            if (Module.ScanForNetworkInterfaceControllers().Any(nic => nic.Id == idInSettings))
            {
                nic = idInSettings;
            }

            // The task is not awaited; it runs beside the scan and watches IsScanAvailable.
            _ = Task.Run(UpdateProgress); // switch to a thread pool thread

            // Because of ConfigureAwait(false), the rest of the method may run on a pool thread,
            // hence the dispatcher Invoke below.
            await Module.ScanModulesAsync(ModuleTypes.Hicp | ModuleTypes.EthernetIp, nic).ConfigureAwait(false);

            _dispatcherService.Invoke(() =>
            {
                _modulesRemoved.Clear();
                // Example: an HICP module and an EtherNet/IP module both with MAC X cause the
                // EtherNet/IP entry to be moved out; an EtherNet/IP module with MAC Y stays.
                foreach (var hicpModule in Modules.OfType<HICPModule>())
                {
                    _modulesRemoved.AddRange(Modules.Where(x => x is EthernetIPModule && x.MacAddress == hicpModule.MacAddress));
                }

                // Matches are collected first and removed afterwards, because removing items while
                // the Where query enumerates Modules would throw.
                foreach (var module in _modulesRemoved)
                {
                    Modules.Remove(module);
                }

                // This re-enables scanning, clears IsBusy and ends the UpdateProgress loop.
                IsScanAvailable = true;
                NoModulesFoundVis = (Modules.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        // Copy communication info from cia_hicp to cia_ethip but only if cia_hicp was discovered
        partial void OnSelectedModuleChanged(Module? value)
        {
            // Null arrives from DeselectModule and from the reset at the start of a scan.
            if (value is null) return;

            if (_modulesRemoved.Count > 0)
            {
                // If several removed entries share the MAC, each is cloned in turn and the last
                // one is kept.
                foreach (Module module in _modulesRemoved.Where(m => m.MacAddress == value.MacAddress))
                {
                    ModuleViewModel.EthernetIpInformationWhenFromTorrelioModule = (EthernetIPModule)module.Clone();
                }
            }
        }
        partial void OnIsScanAvailableChanged(bool value)
        {
            IsBusy = !value;
            WeakReferenceMessenger.Default.Send(new IsScanAvailable(value));
        }
        private void Close()
        {
            // TidyUp runs before the view is closed, so the subscriptions are released first.
            TidyUp();
            _viewCloser.Close(this);
        }
    }
}
