/*
 * Declares the part of IDrive used while the drive is reached over a link, grouped into
 * connection, online state, parameters, state, options and firmware. Long operations return a
 * Task; those that report progress take an IProgress<ProgressModel>, and many of them take a
 * CancellationToken. The options in ConnectedOptions and from GetOptionByType are IOption, the
 * interface that EthernetModule and LiftEncoder implement.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.UserFiles.OTP;
using CommunityToolkit.Mvvm.Input;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A drive on its link: going online and offline, its parameters to and from the drive, its
    /// state, options, control and firmware.
    /// </summary>
    public partial interface IDrive
    {
        #region Connection
        DriveConnectionManager ConnectionManager { get; }

        /// <summary>
        /// Hands the drive a new CommsConnection; OnCommunicationsUpdated gives its handlers a
        /// CommunicationsAddressEventArgs.
        /// </summary>
        void UpdateComms(CommsConnection connection);

        event EventHandler<CommunicationsAddressEventArgs> OnCommunicationsUpdated;

        /// <summary>
        /// Whether no other drive on the link answers at the address.
        /// </summary>
        Task<bool> IsAddressAvailableOnNetwork(int address);
        #endregion

        #region Online state
        Task GoOnLine();

        Task GoOffLine();

        Task PingAsync();

        /// <summary>
        /// Stops the polling and releases the link without waiting.
        /// </summary>
        void ShutDown();

        event EventHandler StatusChanged;

        bool IsFirmwareUpdating { get; }
        #endregion

        #region Parameters
        /// <summary>
        /// Both progress and token may be left out, so a caller can read or write with no reporting
        /// and no way to cancel.
        /// </summary>
        Task ReadParametersFromDrive(IProgress<ProgressModel> progress = null, CancellationToken token = default);

        Task WriteParametersToDrive(IProgress<ProgressModel> progress = null, CancellationToken token = default);

        Task WriteParametersWhichRequireIt();

        /// <summary>
        /// The bool result lets the caller see whether the defaulting went through, instead of only
        /// that the Task ended.
        /// </summary>
        Task<bool> UserDefaultDrive(bool includeFieldbusSettings);

        Task<bool> FactoryDefaultDrive();

        bool SupportsUserDefaults { get; }

        /// <summary>
        /// Same signature as IOption.GetParameterMonitor, so drives and their options hand out
        /// monitors in the same way.
        /// </summary>
        IParameterMonitor GetParameterMonitor(string name);

        /// <summary>
        /// The source is another IDrive. The result is the same DriveCloneStatus type that
        /// CheckForCompatiblity returns.
        /// </summary>
        Task<DriveCloneStatus> CloneAsync(IProgress<ProgressModel> progress, IDrive source, CancellationToken token = default);

        bool HasPlcProgram { get; }

        Task ReadPlcFromDrive(IProgress<ProgressModel> progress, CancellationToken token);

        Task WriteNameToDrive();
        #endregion

        #region State
        Trip CurrentTrip { get; }

        event EventHandler TripChanged;

        PowerSource CurrentPowerSource { get; }

        event EventHandler PowerSourceChanged;

        IDriveControlService DriveControl { get; }

        /// <summary>
        /// A CommunityToolkit async relay command, so a view can bind to it and its running state.
        /// </summary>
        IAsyncRelayCommand WinkCommand { get; }
        #endregion

        #region Options
        ObservableCollection<IOption> ConnectedOptions { get; }

        /// <summary>
        /// Options are picked by OptionType; EthernetModule reports Ethernet and LiftEncoder
        /// reports Encoder.
        /// </summary>
        IOption GetOptionByType(OptionType type);
        #endregion

        #region Firmware
        string IoFirmwareExtension { get; }

        string DspFirmwareExtension { get; }

        bool SupportsFirmwareUpgrade { get; }

        event EventHandler<FirmwareUpdatedEventArgs> FirmwareUpdated;

        FirmwareFileInformation GetFileinformation(string filePath);

        Task<FirmwareFileInformation[]> GetUpdateCandidatesAsync(string folderPath, IProgress<ProgressModel> progress, CancellationToken token);

        /// <summary>
        /// Takes the definitions repro and an I/O and a power firmware path, the same two paths
        /// FirmwareUpdatedEventArgs carries.
        /// </summary>
        Task Update(IDriveDefinitionRepro repro, string ioFirmwarePath, string powerFirmwarePath, IProgress<ProgressModel> progress, CancellationToken token);
        #endregion
    }
}
