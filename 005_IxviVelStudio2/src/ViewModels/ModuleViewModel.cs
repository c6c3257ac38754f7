/*
 * Presents one scanned fieldbus module in a property panel and applies edits to it. Setting
 * ModifiedModule stores a clone as the original and raises change notifications for every bound
 * property. The editable properties write straight into ModifiedModule. The read-only Ethernet/IP
 * identity values come from that module or, failing that, from
 * EthernetIpInformationWhenFromTorrelioModule. Applying copies the password choices onto an HICP
 * module and warns if a changed IP address already answers a ping. It then calls ReconfigureModule
 * on the stored clone with the edited module on a worker thread, and either requests a rescan or
 * shows a localized error. TidyUp must be called to drop the messenger registration and the
 * handler the constructor adds to PropertyChanged.
 */
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Services;
using FieldBus;
using FieldBus.Modules;
using IxviVelStudio2.Resources.Strings;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using IxviVelStudio2.Messages;

namespace IxviVelStudio2.ViewModels
{
    public partial class ModuleViewModel : ObservableObject
    {
        /// <summary>
        /// Assigning this through the generated property runs
        /// OnEthernetIpInformationWhenFromTorrelioModuleChanged, which refreshes every bound
        /// property.
        /// </summary>
        [ObservableProperty]
        private EthernetIPModule? _ethernetIpInformationWhenFromTorrelioModule;
        /// <summary>
        /// Setting this through the generated property runs OnModifiedModuleChanged, which clones
        /// it into _originalModule; writing the backing field directly would skip the snapshot.
        /// </summary>
        [ObservableProperty]
        private Module? _modifiedModule;
        /// <summary>
        /// Read only when applying, where it is copied onto an HICP module together with
        /// SetNewPassword.
        /// </summary>
        [ObservableProperty]
        private string? _newPassword;
        private readonly IMessageService _messageService;
        /// <summary>
        /// The module as it was when selected, kept apart from the edited copy; it is compared for
        /// an IP change and receives the ReconfigureModule call.
        /// </summary>
        private Module? _originalModule;
        [ObservableProperty]
        private bool _setNewPassword;

        public ModuleViewModel(IMessageService messageService)
        {
            _messageService = messageService;
            // Listening to its own notifications makes any property change re-query the apply
            // command's CanExecute, so toggling ApplyButtonEnabled greys the button.
            PropertyChanged += Model_PropertyChanged;

            // The registration is released only by UnregisterAll in TidyUp.
            WeakReferenceMessenger.Default.Register<IsScanAvailable>(this, AppScanningHandler);
        }

        /// <summary>
        /// Pattern casts that yield null for other module types, so the HICP-only and
        /// Ethernet/IP-only members fall back to empty, Hidden or default values.
        /// </summary>
        private HICPModule? HicpModifiedModule => ModifiedModule as HICPModule;
        private EthernetIPModule? EthernetModifiedModule => ModifiedModule as EthernetIPModule;


        #region editable data

        public string IpAddress
        {
            get => ModifiedModule?.IpAddress ?? string.Empty;
            set
            {
                // With no module selected, input is dropped and the getter keeps returning an
                // empty string.
                if (ModifiedModule == null)
                    return;

                ModifiedModule.IpAddress = value;
                OnPropertyChanged();
            }
        }
        public string SubnetMask
        {
            get => ModifiedModule?.SubnetMask ?? string.Empty;
            set
            {
                if (ModifiedModule == null)
                    return;

                ModifiedModule.SubnetMask = value;
                OnPropertyChanged();
                // Both values are computed from SubnetMask, so without these notifications the
                // bound prefix and host count would show the old mask's values.
                OnPropertyChanged(nameof(SubnetMaskPrefix));
                OnPropertyChanged(nameof(SubnetMaxUsable));
            }
        }
        public string SubnetMaskPrefix => IpAddressHelper.ConvertSubnetMaskToBitMask(SubnetMask);
        public string SubnetMaxUsable =>
            $"{AppStrings.MaxNumberOfHostsToolTip} {IpAddressHelper.MaxNumberOfUsableHostsOnSubnet(SubnetMask)}";
        public string Gateway
        {
            get => ModifiedModule?.Gateway ?? string.Empty;
            set
            {
                if (ModifiedModule == null)
                    return;

                ModifiedModule.Gateway = value;
                OnPropertyChanged();
            }
        }
        public string Dns1
        {
            get => ModifiedModule?.Dns1 ?? string.Empty;
            set
            {
                if (ModifiedModule == null)
                    return;

                ModifiedModule.Dns1 = value;
                OnPropertyChanged();
            }
        }
        public string Dns2
        {
            get => ModifiedModule?.Dns2 ?? string.Empty;
            set
            {
                if (ModifiedModule == null)
                    return;

                ModifiedModule.Dns2 = value;
                OnPropertyChanged();
            }
        }
        public bool IsDHCPEnabled
        {
            get => ModifiedModule?.IsDhcpEnabled ?? false;
            set
            {
                if (ModifiedModule == null)
                    return;

                ModifiedModule.IsDhcpEnabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed keeps the control's layout space when no password applies.
        /// </summary>
        public Visibility IsPasswordEnabled
        {
            get
            {
                if (HicpModifiedModule == null)
                    return Visibility.Hidden;

                return !HicpModifiedModule.IsPasswordEnabled 
                    ? Visibility.Hidden 
                    : Visibility.Visible;
            }
        }
        public string ProtocolVersion =>
            HicpModifiedModule?.ProtocolVersion is null 
                ? string.Empty 
                : HicpModifiedModule.ProtocolVersion.ToString();
        public string ModuleVersion =>
            HicpModifiedModule?.ModuleVersion is null 
                ? string.Empty 
                : HicpModifiedModule.ModuleVersion.ToString();
        public string NetworkCardIp => ModifiedModule is null ? string.Empty : ModifiedModule.NetworkCardAddress.ToString();
        public string NetworkCardName => ModifiedModule is null ? string.Empty : ModifiedModule.NetworkCardName;
                
        /// <summary>
        /// The fallback of 19 is used only when no module, or for the password length no HICP
        /// module, is selected.
        /// </summary>
        public int MaxHostNameLength => ModifiedModule?.MaxHostNameLength ?? 19;
        public int MaxPasswordLength => HicpModifiedModule?.MaxPasswordLength ?? 19;
        
        #endregion editable data

        #region Read only data

        /// <summary>
        /// Identity values go through GetEthernetReadonly, so they can show for a selected module
        /// that is not itself an EthernetIPModule.
        /// </summary>
        public string VendorId
        {
            get
            {
                var module = GetEthernetReadonly();
                if (module == null)
                    return string.Empty;

                return Converters.EipStringConverter.ConvertVendorIdToString(module.VendorId);
            }
        }
        public string DeviceType
        {
            get
            {
                var module = GetEthernetReadonly();
                if (module == null)
                    return string.Empty;

                return Converters.EipStringConverter.ConvertDeviceTypeIntToString(module.DeviceType,
                    module.DeviceTypeInt);
            }
        }
        public string Revision
        {
            get
            {
                var module = GetEthernetReadonly();
                if (module == null)
                    return string.Empty;

                return $"{module.Revision}";
            }
        }
        public string SerialNumber
        {
            get
            {
                var module = GetEthernetReadonly();
                if (module == null)
                    return string.Empty;

                return $"{module.SerialNumber}";
            }
        }
        public string State
        {
            get
            {
                var module = GetEthernetReadonly();
                if (module == null)
                    return string.Empty;

                return Converters.EipStringConverter.ConvertStateIntToString(module.State);
            }
        }

        /// <summary>
        /// Unlike the identity values, this ignores the fallback information and reads false unless
        /// the selected module itself is an EthernetIPModule.
        /// </summary>
        public bool IsReachable => EthernetModifiedModule?.IsReachable ?? false;
        public string ModbusVendorName => GetEthernetReadonly()?.ModbusVendorName ?? string.Empty;
        public string ModbusProductCode => GetEthernetReadonly()?.ModbusProductCode ?? string.Empty;
        public string ModbusVersion => GetEthernetReadonly()?.ModbusVersion ?? string.Empty;
        /// <summary>
        /// True when at least one of the three Modbus strings is non-empty; all three empty hides
        /// the Modbus section.
        /// </summary>
        public bool ModbusInfoAvailable => !(string.IsNullOrEmpty(ModbusVendorName) &&
                                             string.IsNullOrEmpty(ModbusProductCode) &&
                                             string.IsNullOrEmpty(ModbusVersion));
        #endregion readonly data

        #region ValidablePasswordProperties
        public string Password
        {
            get => HicpModifiedModule == null ? string.Empty : HicpModifiedModule.Password;
            set
            {
                if (HicpModifiedModule != null)
                    HicpModifiedModule.Password = value;
                // The notification is raised even with no HICP module, so the binding re-reads the
                // empty string.
                OnPropertyChanged();
            }
        }

        public Visibility PasswordVisibility => HicpModifiedModule == null ? Visibility.Hidden : Visibility.Visible;
        #endregion ValidablePasswordProperties

        #region Wink

        /// <summary>
        /// Visible only for an HICP module whose IsWinkable is true.
        /// </summary>
        public Visibility WinkVisibility => (HicpModifiedModule != null) && (HicpModifiedModule is {IsWinkable: true})
            ? Visibility.Visible
            : Visibility.Hidden;

        #endregion Wink

        #region Application User interface Controls

        /// <summary>
        /// Driven by IsScanAvailable messages, while ApplyButtonEnabled is the CanExecute source
        /// that the apply command clears while it runs.
        /// </summary>
        [ObservableProperty]
        private bool _applyButtonAvailable = true;

        [ObservableProperty] 
        private bool _applyButtonEnabled = true;
        #endregion Application User interface Controls

        /// <summary>
        /// Needed when the panel is discarded, because the messenger registration and the
        /// self-subscription are not removed anywhere else.
        /// </summary>
        public void TidyUp()
        {
            PropertyChanged -= Model_PropertyChanged;
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        /// <summary>
        /// Prefers the selected module's own Ethernet/IP data and only otherwise uses the
        /// separately supplied information.
        /// </summary>
        private EthernetIPModule? GetEthernetReadonly()
        {
            if (EthernetModifiedModule != null)
                return EthernetModifiedModule;

            return EthernetIpInformationWhenFromTorrelioModule ?? null;
        }

        /// <summary>
        ///    Ensures that all shown properties are refreshed to the UI.
        /// </summary>
        private void RefreshAllLinkedProperties()
        {
            // Every property derived from the module must be listed here, or it keeps showing the
            // previous module's value after a selection change.
            var linkedProperties = new[]
            {
                nameof(IpAddress),
                nameof(SubnetMask),
                nameof(SubnetMaskPrefix),
                nameof(SubnetMaxUsable),
                nameof(Gateway),
                nameof(Dns1),
                nameof(Dns2),
                nameof(IsDHCPEnabled),
                nameof(VendorId),
                nameof(DeviceType),
                nameof(Revision),
                nameof(SerialNumber),
                nameof(NetworkCardIp),
                nameof(NetworkCardName),
                nameof(State),
                nameof(MaxHostNameLength),
                nameof(IsReachable),
                nameof(ModbusVersion),
                nameof(ModbusProductCode),
                nameof(ModbusVendorName),
                nameof(ModbusInfoAvailable),
                nameof(IsPasswordEnabled),
                nameof(MaxPasswordLength),
                nameof(ModuleVersion),
                nameof(ProtocolVersion),
                nameof(WinkVisibility),
                nameof(Password),
                nameof(PasswordVisibility)
            };
            foreach (var property in linkedProperties)
                OnPropertyChanged(property);
        }

        partial void OnEthernetIpInformationWhenFromTorrelioModuleChanged(EthernetIPModule? value)
        {
            RefreshAllLinkedProperties();
        }

        partial void OnModifiedModuleChanged(Module? value)
        {
            if (value != null)
            {
                _originalModule = (Module)value.Clone();
            }
            else
            {
                _originalModule = null;
                // Writes the backing field, so that property's own change handler does not run;
                // the refresh below covers its dependent properties.
                _ethernetIpInformationWhenFromTorrelioModule = null;
            }

            RefreshAllLinkedProperties();
        }
        
        [RelayCommand]
        private void ExecuteClosePropertyView()
        {
            WeakReferenceMessenger.Default.Send(new DeselectModule());
        }

        private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Every notification, including ApplyButtonEnabled's, re-queries whether apply may
            // run.
            ExecuteApplySettingsMethodCommand.NotifyCanExecuteChanged();
        }

        private bool CanExecuteApplySettingsMethod(string? arg)
        {
            return ApplyButtonEnabled;
        }

        [RelayCommand(CanExecute = nameof(CanExecuteApplySettingsMethod))]
        private async Task ExecuteApplySettingsMethod(string? obj)
        {
            if (HicpModifiedModule != null)
            {
                HicpModifiedModule.SetNewPassword = SetNewPassword;
                HicpModifiedModule.NewPassword = NewPassword;
            }

            // Pings only when the address changed, because an unchanged address would answer with
            // the module itself; if both modules are null the addresses compare equal.
            if (ModifiedModule?.IpAddress != _originalModule?.IpAddress && IsDeviceOnAddress(IpAddress))
            {
                var caption = string.Format(AppStrings.IpAddressAlreadyExist, IpAddress);
                // Any answer other than Yes abandons the apply before anything is disabled.
                var isOkay = await _messageService.ShowYesNoAsync(caption, AppStrings.Warning);
                if (isOkay != MessageResult.Yes)
                    return;
            }

            // Clearing this raises a notification that, through Model_PropertyChanged, disables
            // the apply command until the end of the method.
            ApplyButtonEnabled = false;
            // The wait cursor is disposed when the method returns, after ApplyButtonEnabled is set
            // back.
            using var _ = new OverrideCursor(Cursors.Wait);
            // Reconfiguration runs on the thread pool, so the UI stays responsive while the module
            // is rewritten.
            var fieldBusStatus = await Task.Run(() => _originalModule!.ReconfigureModule(ModifiedModule!));
            if (fieldBusStatus == FieldBusStatus.Success)
            {
                // Pauses two seconds before the rescan is requested.
                System.Threading.Thread.Sleep(2000);
                WeakReferenceMessenger.Default.Send(new RescanRequest());
            }
            else
            {
                // Every non-success status ends up here and is mapped to a message.
                ShowFieldbusStatusMessage(fieldBusStatus);
            }
            
            ApplyButtonEnabled = true;
        }
        
        [RelayCommand]
        private void ExecuteOpenWebPage()
        {
            // With UseShellExecute the link opens in the system's default handler; WebLink must be
            // set on the selected module.
            Process.Start(new ProcessStartInfo
            {
                FileName = _originalModule!.WebLink!.OriginalString,
                UseShellExecute = true
            });
        }
        
        #region Wink

        [RelayCommand]
        private void ExecuteWink()
        {
            if (HicpModifiedModule != null)
            {
                // Wink runs synchronously, and its status, Success included, goes to
                // ShowFieldbusStatusMessage, which shows nothing for Success.
                var fieldBusStatus = HicpModifiedModule.Wink();
                ShowFieldbusStatusMessage(fieldBusStatus);
            }
        }

        #endregion Wink

        private void AppScanningHandler(object recipient, IsScanAvailable message)
        {
            // Hides or shows the apply button according to whether a scan may run.
            ApplyButtonAvailable = message.Value;
        }
        
        private bool IsDeviceOnAddress(string ipAddress)
        {
            Ping ping = new Ping();
            try
            {
                // Waits at most 250 ms; a timeout or any other non-success status counts as no
                // device on the address.
                var result = ping.Send(ipAddress, 250);
                return result is {Status: IPStatus.Success};
            }
            catch (Exception ex) when (ex is PingException or ArgumentException)
            {
                // An address that cannot be pinged is left for the reconfigure call to report.
                return false;
            }
        }
        
        private void ShowFieldbusStatusMessage(FieldBusStatus status)
        {
            // A status with no case here throws ArgumentOutOfRangeException instead of showing a
            // blank error.
            var errorMessage = status switch
            {
                FieldBusStatus.IncorrectModuleTypeForProtocol => AppStrings.IncorrectModuleTypeForProtocol,
                FieldBusStatus.NoResponseFromModule => AppStrings.NoResponseFromModule,
                FieldBusStatus.ModuleDoesNotSupportCommand => AppStrings.NoduleDoesNotSupportCommand,
                FieldBusStatus.WriteFailed => AppStrings.WriteFailed,
                FieldBusStatus.InvalidIpAddress => AppStrings.InvalidIpAddress,
                FieldBusStatus.PasswordRequired => AppStrings.PasswordRequired,
                FieldBusStatus.IncorrectPassword => AppStrings.IncorrectPassword,
                FieldBusStatus.NoModulesFound => AppStrings.NoModulesFound,
                FieldBusStatus.InvalidSubnetMask => AppStrings.InvalidSubnetMask,
                FieldBusStatus.ModuleAndNetworkCardSameIp => AppStrings.ModuleAndNetworkCardSameIp,
                FieldBusStatus.ModuleAndNetworkCardDifferentSubnet => AppStrings.ModuleAndNetworkCardDifferentSubnet,
                FieldBusStatus.Unknown => AppStrings.UnknownError,
                FieldBusStatus.PasswordTooLong => AppStrings.PasswordTooLong,
                FieldBusStatus.HostNameTooLong => AppStrings.HostNameTooLong,
                FieldBusStatus.Success => string.Empty,
                _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
            };

            // The dialog task is discarded, so this method returns without waiting for the user to
            // close the error.
            if (!string.IsNullOrWhiteSpace(errorMessage))
                _ = _messageService.ShowErrorAsync(errorMessage, AppStrings.ErrorCaption);
        }
    }
}
