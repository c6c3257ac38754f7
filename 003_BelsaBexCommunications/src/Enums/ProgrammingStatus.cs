/*
 * Lists the outcomes of a firmware update and of the checks run before one. Success and
 * SuccessButNotReconnected come first, and the rest name reasons an update was refused or failed.
 */
namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Result of a firmware update or of the checks made before one.
    /// </summary>
    public enum ProgrammingStatus
    {
        Success,
        SuccessButNotReconnected,
        CannotSetToProgrammingMode,
        CannotSetDeviceToNormalOperationMode,
        BleChipFirmwareDoesNotMatchHardware,
        CannotReadCurrentBleChipFirmwareVersion,
        FirmwareWasNotUpdated,
        DeviceCannotBeInExternal24VMode,
        DeviceMustBeInInhibitMode,
        DeviceMustBeInStopMode,
        DeviceMustHaveRunTerminalOpenToUpdate,
        InvalidUpdateMode,
        DriveCannotBeUpdatedOnNetwork,
        CannotFindDevice,
        UpdatingDeviceNotSupported,
        BrandingMisMatch,
        FileAndDeviceDoNotMatch,
        /// <summary>
        /// This is an alias of FileAndDeviceDoNotMatch with value 16. The members after it continue
        /// at 17, so inserting a member above shifts every later value.
        /// </summary>
        FileAndDeviceDoNoMatch = FileAndDeviceDoNotMatch,
        DeviceVersionIsBelowFileMinimumVersion,
        DeviceVersionIsAboveFileMaximumVersion,
        DriveAndFileSizeMisMatch,
        DriveAndFileVoltageMisMatch,
        DriveAndFilePowerMisMatch,
        DriveAndFilePhaseMisMatch,
        SerialNumberMismatch,
        CannotDowngradeFirmware,
        CoolvertWrongDriveHardware,
    }
}
