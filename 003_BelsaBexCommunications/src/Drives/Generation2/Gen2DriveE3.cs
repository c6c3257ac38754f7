/*
 * Implements the E3 variant of a Gen 2 drive on top of Gen2DriveMaster: parameter index mapping
 * and traversal, status, display and identity reads, default handling, pairing-code changes, and
 * reading and updating the firmware of a built-in BLE chip. Most public calls check the address
 * first, build a request through ObusGen2Factory and await SendOptibusMessage for a typed reply.
 * BLE chip work follows a fixed sequence. Calibration parameter 240 is written to switch the
 * chip's mode, the code pauses WaitTime, short ASCII commands are exchanged with replies compared
 * byte for byte, and the chip is returned to normal operation. Firmware writing also needs a
 * serial connection, because only then does the constructor create the BluetoothChipUpdater. PLC
 * and parameter-list operations are not supported here and throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.DataContainers.DisplayData;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation2;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;
using BelsaBex.Communications.Option.Generation_2;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.PLC;

namespace BelsaBex.Communications.Drives.Generation2
{
    #nullable disable
    /// <summary>
    /// Gen 2 E3 Drive
    /// </summary>
    internal class Gen2DriveE3 : Gen2DriveMaster
    {
        /// <summary>
        /// Pause in milliseconds placed before and after BLE chip mode switches and before the
        /// final drive reset.
        /// </summary>
        private const int WaitTime = 1500;
        /// <summary>
        /// Group 0 parameter written with SetToUpdateMode or SetToTransparentMode to change the BLE
        /// chip's mode before the raw ASCII commands below are sent.
        /// </summary>
        private const int CalibrationParameterNumber = 240;
        private const int SetToUpdateMode = 1;
        private const int SetToTransparentMode = 2;

        /// <summary>
        /// Text searched for in the version reply; when it is present, that read counts as failed
        /// and is retried.
        /// </summary>
        private const string BleChipErrorResponse = "Err\r";
        
        /// <summary>
        /// Each command byte array below is paired with the reply expected for it. The reply's
        /// length is passed to BleChipSend with the command, and the received bytes must equal the
        /// reply exactly.
        /// </summary>
        private readonly byte[] _checkIfDriveInBleUpdateMode = Encoding.ASCII.GetBytes("%%%");
        private readonly byte[] _checkIfDriveInBleUpdateModeResponse = Encoding.ASCII.GetBytes("&");
        private readonly byte[] _readBleChipVersionInformation = Encoding.ASCII.GetBytes("V\r"); // Carriage return at the end is vital
        private readonly byte[] _setDriveToNormalOperation = Encoding.ASCII.GetBytes("###");
        private readonly byte[] _setDriveToNormalOperationResponse = Encoding.ASCII.GetBytes("$");
        private readonly byte[] _setDriveToTransparentMode = Encoding.ASCII.GetBytes("$$$");
        private readonly byte[] _setDriveToTransparentModeResponse = Encoding.ASCII.GetBytes("CMD>");

        private readonly BluetoothChipUpdater _updater;

        /// <summary>
        /// The updater is created only for a serial connection. For any other connection, or a null
        /// one, _updater stays null and UpdateBleChipFirmwareAsync refuses to run.
        /// </summary>
        public Gen2DriveE3(CommsConnection connection) : base(connection)
        {
            // create updater
            if (connection?.Settings.IsSerial == true)
            {
                _updater = new BluetoothChipUpdater(connection);
            }
        }

        /// <summary>
        /// These override the base class's parameter layout values with this drive type's start
        /// indexes, lengths and bulk-transfer offsets.
        /// </summary>
        private protected override int ParameterVisibilityStartIndex => 81;
        private protected override int DriveNameStartIndex => 91;
        private protected override int ParameterSetOptibusStartIndex => 0;
        private protected override int ParameterSetOptibusEndIndex => 13;
        private protected override int BulkTransferOffsetForVisibility => 1;
        private protected override int ParameterValueLength => 81;
        private protected override int ParameterValueArrayLength => 112;
        private protected override int BulkTransferOffsetForGroup0Visibility => 86;
        private protected override int Group0VisibilityCount => 5;

        /// <summary>
        /// Reports BLE presence by reading the parameter addressed by 0, 0, 255 and testing bit 15
        /// of its Min field; for example, Min 0x8001 gives true and 0x0001 gives false. A
        /// Gen2ErrorException from the read means no BLE, while other exceptions still propagate.
        /// </summary>
        internal async Task<bool> DoesDriveHaveBleBuiltIn(int driveAddress, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            try
            {
                var response = await ReadSingleParameter(driveAddress, 0, 0, 255, token).ConfigureAwait(false);
                return (response.Min & 0x8000) != 0;
            }
            catch (Gen2ErrorException)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the drive for a parameter relative to currentParameter. Group 0 uses operation
        /// codes 4 to 7 and every other group uses 0 to 3, while both group-level moves throw
        /// NotSupportedException before anything is sent.
        /// </summary>
        public override async Task<IdlParameterObject> Traverse(int driveAddress, IdlParameterObject currentParameter, TraverseOperation operation, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            GetIndexValuesForParameterAccess(currentParameter.Group, currentParameter.Parameter, currentParameter.SubIndex, out var index1, out var index2, out var index3);
            bool isGroup0 = currentParameter.Group == 0;
            int operation2;
            switch (operation)
            {
                case TraverseOperation.CheckCurrentParameter:
                    operation2 = isGroup0 ? 0x7 : 0x0;
                    break;
                case TraverseOperation.GetNextParameter:
                    operation2 = isGroup0 ? 0x4 : 0x1;
                    break;
                case TraverseOperation.GetPreviousParameter:
                    operation2 = isGroup0 ? 0x5 : 0x2;
                    break;
                case TraverseOperation.GetStartOfGroup:
                    operation2 = isGroup0 ? 0x6 : 0x3;
                    break;
                case TraverseOperation.GetNextGroup:
                    throw new NotSupportedException("Operation not supported on E type");
                case TraverseOperation.GetPreviousGroup:
                    throw new NotSupportedException("Operation not supported on E type");
                default:
                    throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
            }

            // The request carries only index1 and index2 from GetIndexValuesForParameterAccess, so
            // for groups other than 0 the group number is not sent.
            var gen2Cmd1CGetParameterIndexReceive = await SendOptibusMessage<Gen2Cmd1CGetParameterIndexReceive>(ObusGen2Factory.Cmd1CGetParameterIndexESend(driveAddress, operation2, index1, index2, 0), token).ConfigureAwait(false);
            int returnGroup;
            int returnParameter;
            
                // A reply Index1 of 0 means a group 0 parameter numbered by Index2; any other
                // value is itself the parameter number and is reported as group 1. Example:
                // GetNextParameter from group 1 parameter 12 sends code 0x1 with index1 12, and a
                // reply Index1 of 13 returns group 1, parameter 13, subindex 0.
                if (gen2Cmd1CGetParameterIndexReceive.Index1 == 0)
                {
                    returnGroup = gen2Cmd1CGetParameterIndexReceive.Index1;
                    returnParameter = gen2Cmd1CGetParameterIndexReceive.Index2;
                }
                else
                {
                    returnGroup = 1;
                    returnParameter = gen2Cmd1CGetParameterIndexReceive.Index1;
                }
            
            return new IdlParameterObject(returnGroup, returnParameter, 0);
        }

        /// <summary>
        /// Maps group, parameter and subindex onto the three index slots this drive uses. Group 0
        /// keeps all three in order. For other groups the group number is dropped and the rest
        /// shift left, so group 2 parameter 5 subindex 1 gives 5, 1, 0.
        /// </summary>
        private protected override void GetIndexValuesForParameterAccess(int groupNumber, int parameterNumber, int subParameterNumber,
            out int index1, out int index2, out int index3)
        {
            // group
            if (groupNumber == 0)
            {
                index1 = groupNumber;
                index2 = parameterNumber;
                index3 = subParameterNumber;
            }
            else
            {
                index1 = parameterNumber;
                index2 = subParameterNumber;
                index3 = 0;
            }
        }

#region DriveStatus Functions
        protected internal override bool IsInhibitStatusSupported(int driveCode)
        {
            // True only when the high byte of the drive code is 0x2A or 0x2B; for example, 0x2A15
            // passes and 0x2C15 does not.
            return (driveCode & 0xFF00) == 0x2A00 || (driveCode & 0xFF00) == 0x2B00;
        }

        protected internal override bool IsHardwareIdSupported(int driveCode)
        {
            // Every drive code reports hardware id support on this drive type.
            return true;
        }
#endregion

#region Drive Functions

        /// <summary>
        /// ClearUserDefaults and SaveUserDefaults write the same parameter address, 0, 0, 0xFF, and
        /// differ only in the value: 0x2000 here and 0x1000 in SaveUserDefaults.
        /// </summary>
        public override Task ClearUserDefaults(int driveAddress, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);
            return WriteSingleParameter(driveAddress, 0, 0, 0xFF, 0x2000, token);
        }

        public override Task SaveUserDefaults(int driveAddress, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);
            return WriteSingleParameter(driveAddress, 0, 0, 0xFF, 0x1000, token);
        }

        public override Task FactoryDefault(int driveAddress, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);
            // Factory default uses its own command instead of the parameter write used by the two
            // methods above.
            return SendOptibusMessage<Gen2Cmd19FactoryDefaultDriveReceive>(ObusGen2Factory.Cmd19FactoryDefaultESend(driveAddress), token);
        }

        public override async Task<DriveDisplayData> DriveDisplayDataValues(int driveAddress, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);
            var send = ObusGen2Factory.Cmd12DisplayValue1ESend(driveAddress);
            var receive = await SendOptibusMessage<Gen2Cmd12DisplayValue1Receive>(send, token).ConfigureAwait(false);

            // Every field is copied straight from the reply; only the speed scaling factor changes
            // name, to ScalingFactor.
            return new DriveDisplayDataGen2E3()
            {
                MotorSpeed = receive.MotorSpeed,
                DcBusVoltage = receive.DcBusVoltage,
                DriveTemperature = receive.DriveTemperature,
                MotorCurrent = receive.MotorCurrent,
                MotorPolePairs = receive.MotorPolePairs,
                MotorVoltage = receive.MotorVoltage,
                ScalingFactor = receive.SpeedScalingFactor,
                MotorOutputPower = receive.MotorOutputPower
            };
        }

        public override async Task<DriveInformation> ReadDriveInformation(int driveAddress,
            Gen2DriveTypeInfo driveInfo, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            // Reads parameter set 255 in one request and takes every identity field except the
            // serial number and name from its words: 1 rating code, 2 power rating, 3 and 4 IO
            // firmware and checksum, 5 and 6 PS firmware and checksum, 7 default parameter index
            // and power unit.
            var response = await SendOptibusMessage<Gen2Cmd17ParameterSetReadReceive>(ObusGen2Factory.Cmd17ParameterSetReadESend(driveAddress, 255), token).ConfigureAwait(false);
            // Firmware and power words are in hundredths, so 750 becomes 7.50. Word 7 packs two
            // values: 0x0301 gives DefaultParameterIndex 3 and, from bit 0, PowerUnit 1. The
            // serial number and the name come from two more awaited requests made while the
            // initializer runs, serial number first.
            var driveInformation = new DriveInformation
            {
                Address = driveAddress,
                DefaultParameterIndex = response.ParameterValues[7] >> 8,
                RatingCode = response.ParameterValues[1],
                IoChecksum = response.ParameterValues[4],
                IoFirmwareVersion = response.ParameterValues[3] / (decimal)100,
                PowerRating = response.ParameterValues[2] / (decimal)100,
                PowerUnit = (PowerUnit)((response.ParameterValues[7] & 0x1) == 0 ? 0 : 1),
                PsChecksum = response.ParameterValues[6],
                PsFirmwareVersion = response.ParameterValues[5] / (decimal)100,
                Mode = DriveMode.Normal,
                SerialNumber = await ReadSerialNumber(driveAddress, driveInfo.IdCode, token).ConfigureAwait(false),
                DriveName = await ReadDriveName(driveAddress, token).ConfigureAwait(false),
                IdCode = driveInfo.IdCode,
                DriveType = driveInfo.DriveType
            };

            return driveInformation;
        }

        public override async Task WriteDriveName(int driveAddress, string driveName, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            // The name is turned into 16 integers and written as two parameter sets of 8 each, the
            // first half to set 0xFD and then the second half to set 0xFE.
            List<int> driveNameInts = OptibusUtilities.StringToIntArray(driveName, 16).ToList();
            await  SendOptibusMessage<OptibusMessageGen2Cmd18ParameterSetWriteReceive>(ObusGen2Factory.Cmd18ParameterSetWriteESend(driveAddress, 0xFD, driveNameInts.GetRange(0, 8).ToArray()), token).ConfigureAwait(false);
            await SendOptibusMessage<OptibusMessageGen2Cmd18ParameterSetWriteReceive>(ObusGen2Factory.Cmd18ParameterSetWriteESend(driveAddress, 0xFE, driveNameInts.GetRange(8, 8).ToArray()), token).ConfigureAwait(false);
        }

        public override async Task<DriveStatusData> ReadStatus(int driveAddress, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            // All status fields below come from this single status-and-control register read.
            var response = await SendOptibusMessage<Gen2Cmd11StatusAndControlRegistersReceive>(ObusGen2Factory.Cmd11StatusAndControlRegistersESend(driveAddress), token).ConfigureAwait(false);

            var driveStatus = (LegacyDriveStatus)response.DriveStatus;

            // conversion to bool
            var supportKeypadSpeed = DoesTalleVexKeypadSpeed(driveStatus, response);

            // The combined input/relay register is split so that the low four bits are the digital
            // inputs and the bits from 7 upward are the relay state; 0x85 gives DigitalInput 5 and
            // RelayStatus 1. ScalingSourceRegister has no source in this reply and is always 0.
            return new DriveStatusData
            {
                Status = driveStatus,
                TripCode = response.TripCode,
                ConfigurationRegister = response.ConfigurationRegister,
                DigitalInput = response.DigitalInputStatusRelayOutputStatus & 0x0F,
                RelayStatus = response.DigitalInputStatusRelayOutputStatus >> 7,
                ControlMode = response.ControlMode,
                MotorSpeed = response.MotorSpeed,
                ScalingSourceRegister = 0,
                MaximumSpeed = response.MaxSpeed,
                SupportKeypadSpeed = supportKeypadSpeed,
                DigitalPot = response.DigitalPotValue
            };
        }

        /// <summary>
        /// Keypad speed counts as supported only when the drive is not tripped, the configuration
        /// register has KeypadSpeedEnabled set and bit 0 of KeypadRestartFunction is 1; any one of
        /// these missing gives false.
        /// </summary>
        private static bool DoesTalleVexKeypadSpeed(LegacyDriveStatus legacyDriveStatus, Gen2Cmd11StatusAndControlRegistersReceive status)
        {
            // is drive not tripped
            var isDriveNotTripped = legacyDriveStatus!= LegacyDriveStatus.Tripped;

            // is keypad speed enabled
            var keypadSpeedEnabled = status.ConfigurationRegister.HasFlag(ConfigurationRegisterFlags.KeypadSpeedEnabled);
            
            // is the keypad restart on off 
            var keypadRestart = (status.KeypadRestartFunction & 0x01) != 0;
            
            return isDriveNotTripped && keypadSpeedEnabled && keypadRestart;
        }

        /// <summary>
        /// These members are not async, so the NotSupportedException is thrown at the call itself,
        /// not from a returned task.
        /// </summary>
        public override Task WriteParameterList(int driveAddress, ParameterListWriteValue[] valuesToWrite, IProgress<ProgressModel> progress,
            CancellationToken token)
        {
            throw new NotSupportedException("E3 drive does not support this function");
        }

        public override Task ErasePlcProgram(int driveAddress, CancellationToken token)
        {
            throw new NotSupportedException("E3 drive does not support this function");
        }

        public override Task WritePlcProgramToDrive(int driveAddress, Gen2PlcDataFile file, IProgress<ProgressModel> progress, CancellationToken token)
        {
            throw new NotSupportedException("E3 drive does not support this function");
        }

        public override Task<byte[]> ReadPlcProgramFromDrive(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token)
        {
            throw new NotSupportedException("E3 drive does not support this function");
        }

        public override Task<Gen2PlcParameterInfo> ReadPlcUserParameterValues(int driveAddress, CancellationToken token)
        {
            throw new NotSupportedException("E3 drive does not support this function");
        }
#endregion

#region KeyPad Functions
        /// <summary>
        /// Sets the BLE pairing PIN. Values 0 through 999999 are accepted, covering every code of
        /// up to six decimal digits; anything else throws before a message is sent.
        /// </summary>
        internal Task ChangePairingCode(int driveAddress, int pairingCode, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            if (pairingCode is < 0 or > 999999)
            {
                throw new ArgumentOutOfRangeException(nameof(pairingCode));
            }

            var message = ObusGen2Factory.CmdD5SetBluetoothPinCodeSend(driveAddress, pairingCode);

            return SendOptibusMessage<Gen2CmdD5SetBluetoothPinCodeReceive>(message, token);
        }
#endregion

#region BleChip Functions

        /// <summary>
        /// Reads the BLE chip's version text by switching the chip to transparent mode, sending the
        /// version query and switching back to normal operation. ChipInfo holds the raw reply text,
        /// and ChipVersion is set only when that text contains V followed by a dotted number.
        /// </summary>
        internal async Task<BleChipVersionInfo> ReadBleChipFirmwareVersion(int address, CancellationToken token)
        {
            AddressInRangeTest(address);

            var chipInfo = new BleChipVersionInfo();
            
            // Set to transparent mode
            await WriteSingleParameter(address, 0, 0, CalibrationParameterNumber, SetToTransparentMode, token).ConfigureAwait(false);
            await Task.Delay(WaitTime, token).ConfigureAwait(false);
            
            var messageResponse = await SendOptibusMessage<BleChipReceive>(new BleChipSend(_setDriveToTransparentMode,
                _setDriveToTransparentModeResponse.Length), token).ConfigureAwait(false);

            // A null reply, or any reply other than the exact CMD> bytes, stops here before the
            // version query is sent.
            if (messageResponse == null || !messageResponse.MessageBytes.SequenceEqual(_setDriveToTransparentModeResponse))
            {
                throw new ProgrammingException(ProgrammingStatus.CannotSetToProgrammingMode);
            }

            // retries just in case version bytes are not received
            var retriesLeft = 3;
            // Up to three version queries are made. For example, a first reply containing Err\r
            // sets the failure flag and leaves two attempts, and a good second reply clears the
            // flag and ends the loop.
            bool versionRequestFailed;
            do
            {
                byte[] receivedBytes;
                
                try
                {
                    // 50 is passed as the reply length for the version query, while the mode
                    // commands pass the length of their expected reply.
                    messageResponse = await SendOptibusMessage<BleChipReceive>(new BleChipSend(_readBleChipVersionInformation,
                        50), token).ConfigureAwait(false);
                    receivedBytes = messageResponse.MessageBytes.ToArray();
                }
                catch
                {
                    // A send failure on the last attempt tries to return the chip to normal
                    // operation with CancellationToken.None so that cancellation cannot skip this
                    // step. It logs if that also fails and then rethrows the original exception.
                    if (retriesLeft == 1)
                    {
                        try
                        {
                            await Task.Delay(WaitTime, CancellationToken.None).ConfigureAwait(false);
                            await SendOptibusMessage<BleChipReceive>(new BleChipSend(_setDriveToNormalOperation,
                                _setDriveToNormalOperationResponse.Length), CancellationToken.None).ConfigureAwait(false);
                        }
                        catch
                        {
                            BelsaBexCommunicationsLogger.LogError("Could not set BLE chip to normal operation");
                        }

                        throw;
                    }

                    // An earlier send failure uses up one attempt; continue jumps straight to the
                    // loop condition, so the decrement further down is not applied again.
                    retriesLeft--;
                    versionRequestFailed = true;
                    continue;
                }
                
                try
                {
                    chipInfo.ChipInfo = Encoding.ASCII.GetString(receivedBytes);

                    // An error reply is retried without parsing. Any other reply ends the loop
                    // even when no version pattern is found, which leaves ChipVersion unset.
                    if (chipInfo.ChipInfo.Contains(BleChipErrorResponse))
                    {
                        versionRequestFailed = true;
                    }
                    else
                    {
                        versionRequestFailed = false;

                        var regex = new Regex(@"V(\d+\.\d+)");
                        var match = regex.Match(chipInfo.ChipInfo);
                        if (match.Success)
                        {
                            var version = match.Groups[1].Value;
                            // A reply containing V1.23 gives ChipVersion 1.23.
                            chipInfo.ChipVersion = new Version(version);
                        }
                    }
                }
                catch
                {
                    // Decoding or version-parse errors are logged and count as a failed attempt.
                    BelsaBexCommunicationsLogger.LogError("Could not read BLE chip version from Drive");
                    versionRequestFailed = true;
                }
                
                retriesLeft--;
                
            } while (versionRequestFailed && retriesLeft > 0);
            
            // set to Normal Operation
            await Task.Delay(WaitTime, token).ConfigureAwait(false);
            // The chip is returned to normal operation even when all three queries got error
            // replies; in that case the last reply text is still returned in ChipInfo.
            messageResponse = await SendOptibusMessage<BleChipReceive>(new BleChipSend(_setDriveToNormalOperation,
                _setDriveToNormalOperationResponse.Length), token).ConfigureAwait(false);

            // Only the exact $ reply is accepted; anything else throws even though the version was
            // already read.
            if (!messageResponse.MessageBytes.SequenceEqual(_setDriveToNormalOperationResponse))
            {
                throw new ProgrammingException(ProgrammingStatus.CannotSetDeviceToNormalOperationMode);
            }
            
            return chipInfo;
        }

        /// <summary>
        /// Runs the whole BLE firmware update. It validates inputs and the serial updater, loads
        /// the file and makes sure the chip is not left in update mode. It checks that the drive
        /// has BLE and that the chip text matches the file's chip id and manufacturer. Then it
        /// switches to update mode, writes every block, returns to normal, verifies the new version
        /// and resets the drive.
        /// </summary>
        public async Task UpdateBleChipFirmwareAsync(IProgress<ProgressModel> progress, int driveAddress,
            string bleChipFirmwareFilePath, CancellationToken token)
        {
            AddressInRangeTest(driveAddress);

            if (string.IsNullOrEmpty(bleChipFirmwareFilePath))
            {
                throw new ArgumentNullException(nameof(bleChipFirmwareFilePath));
            }

            // _updater is null unless the constructor received a serial connection.
            if (_updater == null)
            {
                throw new InvalidOperationException("Communication should be serial");
            }

            // The file is parsed through FileHelper.OpenOts1Xml, and a null result means it could
            // not be read.
            var updateFile = FileHelper.OpenOts1Xml<BleChipUpdateFile>(bleChipFirmwareFilePath);
            
            if(updateFile == null)
            {
                throw new FileReadException("Cannot read firmware file");
            }

            // Probes up to three times, 250 ms apart, whether the chip is still in update mode.
            // Only an & reply ends the loop early: ### is then sent to return the chip to normal,
            // followed by a WaitTime pause if $ comes back. Otherwise all three probes are made,
            // and their failures are only logged.
            var counter = 3;
            
            do
            {
                try
                {
                    var result = await SendOptibusMessage<BleChipReceive>(
                        new BleChipSend(_checkIfDriveInBleUpdateMode, _checkIfDriveInBleUpdateModeResponse.Length),
                        token).ConfigureAwait(false);

                    if(result.MessageBytes.SequenceEqual(_checkIfDriveInBleUpdateModeResponse))
                    {
                        var response = await SendOptibusMessage<BleChipReceive>(new BleChipSend(_setDriveToNormalOperation, _setDriveToNormalOperationResponse.Length), token).ConfigureAwait(false);

                        if (response.MessageBytes.SequenceEqual(_setDriveToNormalOperationResponse))
                        {
                            await Task.Delay(WaitTime, token).ConfigureAwait(false);
                        }

                        break;
                    }
                }
                catch
                {
                    BelsaBexCommunicationsLogger.LogError("Failed to check ble chip status");
                }

                // Cancellation is checked here because the catch above also absorbs an
                // OperationCanceledException raised by the probe.
                token.ThrowIfCancellationRequested();

                await Task.Delay(250, token).ConfigureAwait(false);

                counter--;

            } while (counter > 0);

            var hasBle = await DoesDriveHaveBleBuiltIn(driveAddress, token).ConfigureAwait(false);

            if (!hasBle)
            {
                throw new NotSupportedException("This E3 drive does not have BLE");
            }
            
            // The chip text from this read is compared against the file before any firmware is
            // sent.
            var info = await ReadBleChipFirmwareVersion(driveAddress, token).ConfigureAwait(false);

            // The chip id must appear exactly as written in the file, while the manufacturer is
            // compared without regard to case by upper-casing both sides.
            if (!info.ChipInfo.Contains(updateFile.chipId))
            {
                BelsaBexCommunicationsLogger.LogError("Drive BLE chip does not match File BLE chip");
                throw new ProgrammingException(ProgrammingStatus.BleChipFirmwareDoesNotMatchHardware);
            }
            
            if (!info.ChipInfo.ToUpper().Contains(updateFile.chipManufacturer.ToUpper()))
            {
                BelsaBexCommunicationsLogger.LogError("Drive BLE chip does not match File BLE chip");
                throw new ProgrammingException(ProgrammingStatus.BleChipFirmwareDoesNotMatchHardware);
            }

            // Set to update mode
            await Task.Delay(WaitTime, token).ConfigureAwait(false);
            // Writing 1 to the calibration parameter requests update mode. WaitTime pauses
            // surround the write, and an & reply to %%% confirms the switch.
            await WriteSingleParameter(driveAddress, 0, 0, CalibrationParameterNumber, SetToUpdateMode, token).ConfigureAwait(false);
            await Task.Delay(WaitTime, token).ConfigureAwait(false);

            var response2 = await SendOptibusMessage<BleChipReceive>(new BleChipSend(_checkIfDriveInBleUpdateMode, _checkIfDriveInBleUpdateModeResponse.Length), token).ConfigureAwait(false);

            if (!response2.MessageBytes.SequenceEqual(_checkIfDriveInBleUpdateModeResponse))
            {
                throw new ProgrammingException(ProgrammingStatus.CannotSetToProgrammingMode);
            }

            // The file contents become an array of byte blocks. Its length is the progress
            // maximum, and Current rises by one for each confirmed block.
            var listBleOperations = _updater.CreateMessageBytesFromFileContents(updateFile);

            var progModel = new ProgressModel
            {
                Minimum = 0,
                Current = 0,
                Maximum = listBleOperations.Length
            };
            
            progress?.Report(progModel);
            
            try
            {
                foreach (var byteArray in listBleOperations)
                {
                    // confirmation means the response byte line ends where the request byte(s) should be
                    var confirmation = await _updater.WriteBleUpdateToBleChip(byteArray, false, token).ConfigureAwait(false);
                
                    // A block that is not confirmed aborts the update with NoResponseException,
                    // and no later blocks are sent.
                    if(!confirmation)
                    {
                        throw new NoResponseException();
                    }

                    progModel.Current++;
                    progress?.Report(progModel);
                
                    // Cancellation is checked between blocks, after each block is confirmed and
                    // reported.
                    token.ThrowIfCancellationRequested();
                }

                await Task.Delay(WaitTime, token).ConfigureAwait(false);
            
                // After the last block, the chip is switched back with ### and must answer $
                // exactly.
                var response1 = await SendOptibusMessage<BleChipReceive>(new BleChipSend(_setDriveToNormalOperation, _setDriveToNormalOperationResponse.Length), token).ConfigureAwait(false);
            
                if (!response1.MessageBytes.SequenceEqual(_setDriveToNormalOperationResponse))
                {
                    throw new ProgrammingException(ProgrammingStatus.CannotSetDeviceToNormalOperationMode);
                }
            
                await Task.Delay(WaitTime, token).ConfigureAwait(false);

                // The version is read again through transparent mode and must equal the file's
                // version exactly; an older or a newer version both throw FirmwareWasNotUpdated.
                var infoAfterWrite = await ReadBleChipFirmwareVersion(driveAddress, token).ConfigureAwait(false);

                var version = new Version(updateFile.version);
            
                if (infoAfterWrite.ChipVersion.CompareTo(version) != 0)
                {
                    throw new ProgrammingException(ProgrammingStatus.FirmwareWasNotUpdated);
                }
            
                await Task.Delay(WaitTime, token).ConfigureAwait(false);
                
                // The drive is reset only after the version check passes.
                await Reset(driveAddress, token).ConfigureAwait(false);
            }
            finally
            {
                // Progress is marked finished whether the write phase succeeds, fails or is
                // cancelled. Failures before the try block do not report a finished state.
                progModel.IsFinished = true;
                progress?.Report(progModel);
            }
        }
#endregion
    }
}
