/*
 * Drives a BGAPI serial dongle as a BLE central: it scans for advertisers, connects and optionally
 * bonds with a passkey, discovers the peer's GATT attributes, and exchanges Optibus ASCII messages
 * over one characteristic. Commands go out synchronously through BgApi, while results arrive on
 * the ApiEvent callback. That callback either files scan and discovery events into lists or
 * completes the TaskCompletionSource that the issuing method is awaiting with a timeout, so each
 * waiting method creates its completion source or clears its list before it sends the command.
 * Connect must finish before sending, because it fills the lists that
 * ConfigureServiceAndCharacteristic searches for the write and indicate handles that
 * SendAndReceiveMessageAsync uses. Replies may span several indication events, so fragments are
 * buffered until an end marker byte arrives.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Helpers;
using BelsaBex.Communications.Helpers.BluegigaApi;
using BelsaBex.Communications.Messages;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static BelsaBex.Communications.Helpers.BluegigaApi.BgApi;

namespace BelsaBex.Communications.Comms
{
    /// <summary>
    /// Class for handling bluegiga messages and dongle.
    /// </summary>
    /// <seealso cref="BelsaBex.Communications.Comms.IBluetoothLowEnergy" />
    class BluegigaAdapter : IBluetoothLowEnergy
    {
        /// <summary>
        /// Selects the byte that ends an incoming indication stream: '&gt;' for OptistickSmart and
        /// carriage return for every other device type.
        /// </summary>
        private readonly Enums.BluetoothLowEnergyDeviceType _device;

        /// <summary>
        /// Created in SetupCommunications and left null when the constructor gets no serial port,
        /// so SetupCommunications must run before any command is issued.
        /// </summary>
        private BgApi _bluegigaApi;

        /// <summary>
        /// Handle of the current BLE link. It stays -1 until Connect stores the handle returned by
        /// the connect command, and every attribute command and disconnect passes it.
        /// </summary>
        private int ConnectionHandle { get; set; } = -1;

        /// <summary>
        /// Every distinct scan response seen so far, kept to suppress repeats. Nothing shown clears
        /// it, so a sender that re-advertises identical data is reported only once per adapter
        /// instance, even across discovery sessions.
        /// </summary>
        private readonly List<ble_msg_gap_scan_response_evt_t> _gapScanResponses = new List<ble_msg_gap_scan_response_evt_t>();
        /// <summary>
        /// Filled by find-information events during GetDescriptions; only whether it is empty is
        /// checked.
        /// </summary>
        private readonly List<ble_msg_attclient_find_information_found_evt_t> _descriptionsFound = new List<ble_msg_attclient_find_information_found_evt_t>();
        /// <summary>
        /// Filled by group-found events during GetServices and searched by FindService.
        /// </summary>
        private readonly List<ble_msg_attclient_group_found_evt_t> _servicesFound = new List<ble_msg_attclient_group_found_evt_t>();
        /// <summary>
        /// Filled by read-by-type value events during GetCharacteristics and searched by
        /// FindCharacteristic.
        /// </summary>
        private readonly List<ble_msg_attclient_attribute_value_evt_t> _characteristicsFound = new List<ble_msg_attclient_attribute_value_evt_t>();

        /// <summary>
        /// Milliseconds that each dongle-side step waits before the code moves on or fails:
        /// connection status, bonding, discovery procedures, single chunk writes, indicate setup,
        /// the version read and disconnect.
        /// </summary>
        private const int MaxWaitForBluegigaDongle = 2000;
        /// <summary>
        /// Default wait in milliseconds for the reply to an Optibus request.
        /// </summary>
        private const int MaxWaitForDriveResponse = 1500;
        private const int MaxWaitForOptistickResponse = 5000; // Optistick response times can be up to 5 secs

        /// <summary>
        /// One-shot signals completed by _bluegigaApi_ApiEvent. Each is replaced with a new
        /// instance just before the command whose event it awaits, so an event left over from an
        /// earlier step cannot satisfy a later wait, and TrySetResult makes duplicate events
        /// harmless.
        /// </summary>
        private TaskCompletionSource<ble_msg_sm_bond_status_evt_t> _bondingStatusCompleted;
        private TaskCompletionSource<ble_msg_sm_bonding_fail_evt_t> _bondingFailCompleted;
        private TaskCompletionSource<ble_msg_sm_passkey_request_evt_t> _passKeyRequestedCompleted;
        private TaskCompletionSource<bool> _procedureCompleted;
        private TaskCompletionSource<bool> _attributeUpdateCompleted;
        private TaskCompletionSource<byte[]> _attributeValueReadComplete;
        private TaskCompletionSource<int> _disconnectCompleted;
        private TaskCompletionSource<ble_msg_connection_status_evt_t> _connectionStatusCompleted;

        /// <summary>
        /// Hex fragments searched for inside the discovered UUID strings: FindCharacteristic uses
        /// this one and FindService the next.
        /// </summary>
        private const string BleCharacterId = "16962447C62361BAD94B4D1E43535349";
        private const string BleServiceId = "55E405D2AF9FA98FE54A7DFE43535349";

        /// <summary>
        /// With a null or empty port name no dongle is opened here, and SetupCommunications has to
        /// be called before any other member.
        /// </summary>
        public BluegigaAdapter(Enums.BluetoothLowEnergyDeviceType device, string serialPort)
        {
            _device = device;
            if (!string.IsNullOrEmpty(serialPort))
            {
                SetupCommunications(serialPort);
            }
        }

        public event EventHandler<BleDeviceDiscoveredEventArgs> DeviceDiscovered;

        #region IBluetoothLowEnergy Implementation

        /// <summary>
        /// Opens the port and sends a hello command as the first exchange with the dongle; any
        /// failure is logged and rethrown unchanged. The event handler is attached only after both
        /// succeed, so a failed setup leaves no subscription behind.
        /// </summary>
        public void SetupCommunications(string serialPort)
        {
            try
            {
                _bluegigaApi = new BgApi(serialPort);
                _bluegigaApi.Open();
                _bluegigaApi.ble_cmd_system_hello();
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Could not setup bluegiga comms");
                throw;
            }
            _bluegigaApi.ApiEvent += _bluegigaApi_ApiEvent;
        }

        /// <summary>
        /// Routes each dongle event to a handler by its runtime type. The three guarded
        /// attribute-value cases must stay ahead of the unguarded one, which only logs value types
        /// that nothing waits for. Bonding and passkey events go straight to their completion
        /// sources, and the null-conditional calls drop such events when no Connect has created
        /// those sources.
        /// </summary>
        private void _bluegigaApi_ApiEvent(BgApiEvent evt)
        {
            switch (evt)
            {
                case ble_msg_gap_scan_response_evt_t scanresp:
                    HandleScanEvent(scanresp);
                    break;
                case ble_msg_connection_status_evt_t conn_status:
                    HandleConnectStatusEvent(conn_status);
                    break;
                case ble_msg_connection_disconnected_evt_t disconnect:
                    HandleDisconnectEvent(disconnect);
                    break;
                case ble_msg_attclient_find_information_found_evt_t info:
                    HandleInformationFoundEvent(info);
                    break;
                case ble_msg_attclient_group_found_evt_t gro:
                    HandleGroupFoundEvent(gro);
                    break;
                case ble_msg_attclient_attribute_value_evt_t attribute when attribute.type == attribute_value_type.attclient_attribute_value_type_read_by_type:
                    HandleAttributeTypeRead(attribute);
                    break;
                case ble_msg_attclient_attribute_value_evt_t attribute when attribute.type == attribute_value_type.attclient_attribute_value_type_indicate:
                    HandleAttributeUpdateEvent(attribute);
                    break;
                case ble_msg_attclient_attribute_value_evt_t attribute when attribute.type == attribute_value_type.attclient_attribute_value_type_read:
                    HandleAttributeReadEvent(attribute);
                    break;
                case ble_msg_attclient_attribute_value_evt_t attribute:
                    _bluegigaApi.log("ble_msg_attclient_attribute_value_evt_t type:x");
                    _bluegigaApi.log("<-- " + string.Join(" ", attribute.type.ToString()));
                    break;
                case ble_msg_attclient_procedure_completed_evt_t completed:
                    HandleProcedureCompletedEvent(completed);
                    break;
                case ble_msg_sm_bond_status_evt_t bonderStatus:
                    _bondingStatusCompleted?.TrySetResult(bonderStatus);
                    break;
                case ble_msg_sm_bonding_fail_evt_t bonderFail:
                    _bondingFailCompleted?.TrySetResult(bonderFail);
                    break;
                case ble_msg_sm_passkey_request_evt_t passKeyRequest:
                    _passKeyRequestedCompleted?.TrySetResult(passKeyRequest);
                    break;
                default:
                    _bluegigaApi.log($"Other BG event ID = {evt.Id}");
                    break;
            }
        }

        /// <summary>
        /// Signals the waiting step only on success. A failed procedure leaves the completion
        /// source pending, so the waiter ends on its timeout instead.
        /// </summary>
        private void HandleProcedureCompletedEvent(ble_msg_attclient_procedure_completed_evt_t completedResult)
        {
            if (completedResult.Result == ble_error.ble_err_success)
            {
                _procedureCompleted?.TrySetResult(true);
            }
            _bluegigaApi.log("ble_msg_attclient_procedure_completed_evt_t");
            _bluegigaApi.log("<-- " + string.Join(" ", completedResult.Data.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// Reassembles an indicated reply that may arrive split over several events. A chunk
        /// holding the end flag while nothing is buffered becomes the whole message at once;
        /// otherwise chunks are appended to _preMsg until the accumulated bytes contain the flag.
        /// Example for a non-Optistick device: a chunk A B followed by a chunk C plus carriage
        /// return completes _wholeMsg as A B C carriage return on the second event.
        /// SendAndReceiveMessageAsync resets both buffers before each request.
        /// </summary>
        private void HandleAttributeUpdateEvent(ble_msg_attclient_attribute_value_evt_t attributeResult) 
        {
            byte[] bytesInResponse = attributeResult.value;
            char expectedEndFlag = _device == Enums.BluetoothLowEnergyDeviceType.OptistickSmart ? '>' : '\r';

            if (Array.Exists(bytesInResponse, (element) => element == (byte)expectedEndFlag) && _preMsg.Count == 0)
            {
                _wholeMsg = new List<byte>();
                _wholeMsg.AddRange(bytesInResponse);
                _attributeUpdateCompleted?.TrySetResult(true);
                // Returning here skips the logging at the end of the method.
                return;
            }
            else
            {
                // The first fragment starts a new buffer, and later fragments are appended to what
                // is already buffered.
                if (_preMsg.Count == 0)
                {
                    _preMsg = new List<byte>();
                    _preMsg.AddRange(bytesInResponse);
                }
                else
                {
                    _preMsg.AddRange(bytesInResponse);
                }

                // The flag may sit in any earlier fragment, so the whole buffer is searched, not
                // just the new chunk.
                if (Array.Exists(_preMsg.ToArray(), (element) => element == (byte)expectedEndFlag))
                {
                    _wholeMsg = new List<byte>();
                    _wholeMsg.AddRange(_preMsg);
                    _attributeUpdateCompleted?.TrySetResult(true);
                }
            }
            _bluegigaApi.log("ble_msg_attclient_attribute_value_evt_t type:2");
            _bluegigaApi.log("<-- " + string.Join(" ", attributeResult.value.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// Collects the characteristic declarations returned by GetCharacteristics' read-by-type
        /// request, for FindCharacteristic to search.
        /// </summary>
        private void HandleAttributeTypeRead(ble_msg_attclient_attribute_value_evt_t attributeResult)
        {
            _characteristicsFound.Add(attributeResult);
            _bluegigaApi.log("ble_msg_attclient_attribute_value_evt_t type:3");
            _bluegigaApi.log("<-- " + string.Join(" ", attributeResult.value.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// Delivers the value of a direct handle read, as requested by GetBleChipVersion.
        /// </summary>
        private void HandleAttributeReadEvent(ble_msg_attclient_attribute_value_evt_t attributeResult)
        {
            _attributeValueReadComplete?.TrySetResult(attributeResult.value);
        }

        private void HandleGroupFoundEvent(ble_msg_attclient_group_found_evt_t groupFoundResult)
        {
            _servicesFound.Add(groupFoundResult);

            _bluegigaApi.log("ble_msg_attclient_group_found_evt_t");
            _bluegigaApi.log("<-- " + string.Join(" ", groupFoundResult.Data.Select(x => x.ToString("X2"))));
        }

        private void HandleInformationFoundEvent(ble_msg_attclient_find_information_found_evt_t infoResult)
        {
            _descriptionsFound.Add(infoResult);
            _bluegigaApi.log("ble_msg_attclient_find_information_found_evt_t");
            _bluegigaApi.log("<-- " + string.Join(" ", infoResult.Data.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// ConnectionLost handlers are invoked before _disconnectCompleted is set. They also run
        /// when Disconnect itself dropped the link, so subscribers cannot tell a requested
        /// disconnect from a lost one.
        /// </summary>
        private void HandleDisconnectEvent(ble_msg_connection_disconnected_evt_t disconnectResult)
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
            _disconnectCompleted?.TrySetResult(disconnectResult.reason);
            _bluegigaApi.log("ble_msg_connection_disconnected_evt_t");
            _bluegigaApi.log("<-- " + string.Join(" ", disconnectResult.Data.Select(x => x.ToString("X2"))));
        }

        public event EventHandler ConnectionLost;

        /// <summary>
        /// Only the first status after Connect creates a new completion source is delivered; later
        /// status events are just logged.
        /// </summary>
        private void HandleConnectStatusEvent(ble_msg_connection_status_evt_t statusResult)
        {
            if (_connectionStatusCompleted != null && !_connectionStatusCompleted.Task.IsCompleted)
            {
                _connectionStatusCompleted.TrySetResult(statusResult);
            }

            _bluegigaApi.log("ble_msg_connection_status_evt_t");
            _bluegigaApi.log("<-- " + string.Join(" ", statusResult.Data.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// Only a response whose data and sender both differ from every earlier one is recorded and
        /// may raise DeviceDiscovered. Empty data is still recorded, but it returns before the
        /// logging below. A failure while building device details is logged and the event is not
        /// raised, and any other exception is caught by the outer block and logged.
        /// </summary>
        private void HandleScanEvent(ble_msg_gap_scan_response_evt_t scanResult)
        {
            try
            {
                if (!_gapScanResponses.Where(def => def.data.SequenceEqual(scanResult.data) && def.sender.ToString() == scanResult.sender.ToString()).Any())
                {
                    _gapScanResponses.Add(scanResult);

                    if (scanResult.data == null || scanResult.data.Length == 0)
                        return;

                    try
                    {
                        byte[] cleaned_bytes = BluetoothLeInformation.CleanBytes(scanResult.data);
                        if (cleaned_bytes != null && cleaned_bytes.Length > 0)
                        {
                            BluetoothLeInformation info = CreateBluetoothLeInformation(cleaned_bytes, scanResult);

                            DeviceDiscovered?.Invoke(this, new BleDeviceDiscoveredEventArgs(info));
                        }
                    }
                    catch
                    {
                        BelsaBexCommunicationsLogger.LogError("Failed to get BLE device info from bluegiga");
                    }
                }
                _bluegigaApi.log("ble_msg_gap_scan_response_evt_t");
                _bluegigaApi.log("<-- " + string.Join(" ", scanResult.data.Select(x => x.ToString("X2"))));
            }
            catch
            {
                _bluegigaApi.log("ble_msg_gap_scan_response_evt_t: Something goes wrong", true);
            }
        }

        /// <summary>
        /// Builds the event payload. The names come from the cleaned bytes, while the device type
        /// is derived from the raw advertising data. DisplayDeviceName drops the last five
        /// characters: a 12-character name "Pump01 A1B2C" gives Substring(0, 7), "Pump01 ", trimmed
        /// to "Pump01". A name shorter than five characters throws, which HandleScanEvent catches
        /// and logs. An address_type of 0 maps to Public and anything else to Random, and a bond
        /// value of 0xFF marks the device as needing a pairing key.
        /// </summary>
        private BluetoothLeInformation CreateBluetoothLeInformation(byte[] cleanedBytes, ble_msg_gap_scan_response_evt_t scanResult)
        {
            string nameString = System.Text.Encoding.ASCII.GetString(cleanedBytes);
            return new BluetoothLeInformation()
            {
                DeviceType = BluetoothLeInformation.GetDeviceTypeFromName(scanResult.data),
                AdvertisedDeviceName = nameString,
                Rssi = scanResult.rssi,
                BluetoothAddress = scanResult.sender.Address,
                DeviceAddressType = scanResult.address_type == 0 ? Enums.BluetoothLowEnergyAddressType.Public : Enums.BluetoothLowEnergyAddressType.Random,
                DisplayDeviceName = nameString.Substring(0, nameString.Length - 5).Trim(),
                IsPairingKeyRequired = scanResult.bond == 0xFF
            };
        }

        /// <summary>
        /// Handle that outgoing Optibus chunks are written to; set by
        /// ConfigureServiceAndCharacteristic or InvalidateHandles.
        /// </summary>
        private int AttributeHandleToWriteOptibusTo { get; set; }
        /// <summary>
        /// Handle that receives the indicate value in SetupCharacteristicIndicate.
        /// </summary>
        private int CharacteristicIndicateAttributeHandle { get; set; }
        /// <summary>
        /// Fragments of an indicated reply, collected until the end flag arrives.
        /// </summary>
        private List<byte> _preMsg = new List<byte>();
        /// <summary>
        /// Complete reply, handed from HandleAttributeUpdateEvent to SendAndReceiveMessageAsync.
        /// </summary>
        private List<byte> _wholeMsg = new List<byte>();

        /// <summary>
        /// Derives the two working handles from the discovery results, asking for UUID strings of
        /// 32 characters. The characteristic's declaration handle must lie within the service's
        /// start and end handles. The write handle is the one after it and the indicate handle the
        /// one after that. Example: a service spanning 30 to 45 with its declaration at 40 gives
        /// write handle 41 and indicate handle 42, while a declaration at 50 invalidates both.
        /// </summary>
        private void ConfigureServiceAndCharacteristic()
        {
            var serviceIndexes = FindService(32);
            int serviceStart = serviceIndexes.start;
            int serviceEnd = serviceIndexes.end;
            int characteristicWriteAttributeHandle = FindCharacteristic(32);
            if (characteristicWriteAttributeHandle < serviceStart || characteristicWriteAttributeHandle > serviceEnd)
            {
                InvalidateHandles();
                return;
            }

            AttributeHandleToWriteOptibusTo = characteristicWriteAttributeHandle + 1;
            CharacteristicIndicateAttributeHandle = characteristicWriteAttributeHandle + 2;
        }

        /// <summary>
        /// Marks both handles unusable with negative values.
        /// </summary>
        private void InvalidateHandles()
        {
            AttributeHandleToWriteOptibusTo = -1;
            CharacteristicIndicateAttributeHandle = -2;
        }

        /// <summary>
        /// Takes the first discovered service whose UUID string has exactly the expected length and
        /// contains BleServiceId, and returns (-1, -1) when none matches.
        /// </summary>
        private (int start, int end) FindService(int expectedUuidLength)
        {
            ble_msg_attclient_group_found_evt_t service = null;
            foreach (var foundService in _servicesFound)
            {
                if (foundService.uuidString.Length == expectedUuidLength && foundService.uuidString.Contains(BleServiceId))
                {
                    service = foundService;
                    break;
                }
            }

            if (service != null)
            {
                return (service.start, service.end);
            }
            else
            {
                return (-1, -1);
            }
        }

        /// <summary>
        /// Takes the first read-by-type result whose value string is at least the expected length
        /// and contains BleCharacterId, and returns its attribute handle, or -1 when none matches.
        /// The length is a minimum here, unlike the exact length that FindService requires.
        /// </summary>
        private int FindCharacteristic(int expectedUuidLength)
        {
            ble_msg_attclient_attribute_value_evt_t characteristic = null;
            foreach (var foundCharacteristic in _characteristicsFound)
            {
                if (foundCharacteristic.ValueString.Length >= expectedUuidLength && foundCharacteristic.ValueString.Contains(BleCharacterId))
                {
                    characteristic = foundCharacteristic;
                    break;
                }
            }

            if (characteristic == null)
            {
                return -1;
            }
            
            return characteristic.atthandle;
        }

        /// <summary>
        /// Stops any running procedure and drops any link before starting a generic scan. Results
        /// then arrive as scan events and surface through DeviceDiscovered.
        /// </summary>
        public void BeginDiscovery()
        {
            try
            {
                EndDiscovery();
                // Only the link is dropped: Disconnect would also close the port the scan needs.
                _bluegigaApi.ble_cmd_connection_disconnect(ConnectionHandle);
            }
            catch
            {
                //Sorry, too hard to figure out if it's disconnected or not at this point
            }

            // A null response returns quietly; otherwise the result code is passed to
            // BgErrorConversion.
            var resp = _bluegigaApi.ble_cmd_gap_discover(ble_GAP_DiscoveryMode.gap_discover_generic);
            if (resp is null)
            {
                return;
            }

            BgErrorConversion.ConvertBluegigaError(resp.Result);
        }

        /// <summary>
        /// Ends a running scan or other GAP procedure. Connect also calls this when the dongle
        /// reports the wrong state for a connect.
        /// </summary>
        public void EndDiscovery()
        {
            var resp = _bluegigaApi.ble_cmd_gap_end_procedure();
            if (resp is null)
            {
                return;
            }

            BgErrorConversion.ConvertBluegigaError(resp.Result);
        }

        /// <summary>
        /// Connects by address and runs the setup sequence in order. It waits for link status,
        /// bonds with a passkey if one is requested, then discovers descriptors, services and
        /// characteristics, each retried up to three times. Last it configures the handles, sets up
        /// indications and reads the chip version. A descriptor failure repeats the whole connect
        /// attempt, while a service or characteristic failure retries only that step, and the third
        /// failure's exception propagates.
        /// </summary>
        public async Task Connect(byte[] bluetoothAddress, int addressType, string pairingKey)
        {
            bd_addr address = new();
            // Copies the caller's bytes into the dongle's address structure, so the input has to
            // fit within that structure.
            Array.Copy(bluetoothAddress, address.Address, bluetoothAddress.Length);

            _bluegigaApi.ble_cmd_sm_set_bondable_mode((int)ble_Bondable.ble_sm_bondable_yes);
            _bluegigaApi.ble_cmd_sm_set_parameters(1, 7, 4);
            
            const int maxAttempts = 3;
            int attemptCount = maxAttempts;
            ble_msg_gap_connect_direct_rsp_t resp = null;
            
            do
            {
                // New completion sources for each attempt, so status or bonding events from a
                // failed attempt cannot satisfy the next one.
                _connectionStatusCompleted = new TaskCompletionSource<ble_msg_connection_status_evt_t>();
                _bondingFailCompleted = new TaskCompletionSource<ble_msg_sm_bonding_fail_evt_t>();
                _bondingStatusCompleted = new TaskCompletionSource<ble_msg_sm_bond_status_evt_t>();
                _passKeyRequestedCompleted = new TaskCompletionSource<ble_msg_sm_passkey_request_evt_t>();

                resp = _bluegigaApi.ble_cmd_gap_connect_direct(address, addressType, 60, 76, 500, 0);
                if (resp is null)
                {
                    throw new OpenCommsException("Cannot open Bluegiga connection");
                }

                // A wrong-state result triggers EndDiscovery and another attempt, and continue in
                // this do-while jumps to the attemptCount check. Any other error is handed to
                // BgErrorConversion, and Connect returns without discovery.
                if (resp.Result != ble_error.ble_err_success)
                {
                    if (resp.Result != ble_error.ble_err_wrong_state)
                    {
                        BgErrorConversion.ConvertBluegigaError(resp.Result);
                        return;
                    }

                    EndDiscovery();
                    attemptCount--;
                    continue;
                }

                ConnectionHandle = resp.connection_handle;
                // If no status event arrives within the dongle timeout, the connect is aborted
                // with an exception rather than retried.
                await Task.WhenAny(_connectionStatusCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)).ConfigureAwait(false);
                if (!_connectionStatusCompleted.Task.IsCompleted)
                {
                    throw new OpenCommsException("Cannot open Bluegiga connection");
                }

                // Whichever bonding event arrives first, or the timeout, ends this wait. A timeout
                // with none of the three continues without bonding.
                await Task.WhenAny(Task.Delay(MaxWaitForBluegigaDongle), _bondingFailCompleted.Task, _bondingStatusCompleted.Task, _passKeyRequestedCompleted.Task).ConfigureAwait(false);
                // A bonding failure clears stored bonds, closes the link and the port through
                // Disconnect, and reports the failure code.
                if (_bondingFailCompleted.Task.IsCompleted)
                {
                    _bluegigaApi.ble_cmd_sm_delete_bonding(255);
                    Disconnect();
                    BgErrorConversion.ConvertBluegigaError(_bondingFailCompleted.Task.Result.Result);
                    return;
                }

                if (_passKeyRequestedCompleted.Task.IsCompleted)
                {
                    await BondWithDevice(pairingKey).ConfigureAwait(false);
                }

                // A descriptor discovery failure costs one attempt and loops back to connect
                // again; after the third failure the exception escapes.
                try
                {
                    await GetDescriptions().ConfigureAwait(false);
                    break;
                }
                catch
                {
                    attemptCount--;
                    if (attemptCount == 0) throw;
                }
            } while (attemptCount > 0);

            // Services and characteristics each get their own three tries without reconnecting.
            attemptCount = maxAttempts;
            do
            {
                try
                {
                    await GetServices().ConfigureAwait(false);
                    break;
                }
                catch
                {
                    attemptCount--;
                    if (attemptCount == 0) throw;
                }
            } while (attemptCount > 0);

            attemptCount = maxAttempts;
            do
            {
                try
                {
                    await GetCharacteristics().ConfigureAwait(false);
                    break;
                }
                catch
                {
                    attemptCount--;
                    if (attemptCount == 0) throw;
                }
            } while (attemptCount > 0);

            // These steps depend on the lists filled just above. SetupCharacteristicIndicate
            // blocks synchronously for up to the dongle timeout plus 250 ms.
            ConfigureServiceAndCharacteristic();
            SetupCharacteristicIndicate();
            BleChipVersion = await GetBleChipVersion().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Answers the dongle's passkey request with the pairing key parsed as a number, and the
        /// bonding sources are renewed first so that only events after the entry count. A failure
        /// event takes precedence over a status event and throws IncorrectBlePairingKeyException,
        /// and neither arriving within the timeout throws OpenCommsException. A key that does not
        /// parse, such as an empty string or letters, throws ArgumentException before anything is
        /// sent.
        /// </summary>
        private async Task BondWithDevice(string pairingKey)
        {
            _bondingFailCompleted = new TaskCompletionSource<ble_msg_sm_bonding_fail_evt_t>();
            _bondingStatusCompleted = new TaskCompletionSource<ble_msg_sm_bond_status_evt_t>();

            if (!long.TryParse(pairingKey, out long pairKeyLong))
                throw new ArgumentException("Pairing pin is invalid", nameof(pairingKey));

            var resp1 = _bluegigaApi.ble_cmd_sm_passkey_entry(ConnectionHandle, pairKeyLong);
            if (resp1.Result != ble_error.ble_err_success)
            {
                BgErrorConversion.ConvertBluegigaError(resp1.Result);
                return;
            }

            await Task.WhenAny(Task.Delay(MaxWaitForBluegigaDongle), _bondingFailCompleted.Task, _bondingStatusCompleted.Task).ConfigureAwait(false);
            if (_bondingFailCompleted.Task.IsCompleted)
            {
                throw new IncorrectBlePairingKeyException();
            }
            if (!_bondingStatusCompleted.Task.IsCompleted)
            {
                throw new OpenCommsException("Could not pair to device");
            }
        }

        /// <summary>
        /// Writes the indicate value 2 to the indicate handle; reply data then arrives as
        /// indication events handled by HandleAttributeUpdateEvent. Both waits block the calling
        /// thread through AsyncContext.Run: first on the write procedure, for up to the dongle
        /// timeout, then for a fixed 250 ms.
        /// </summary>
        private void SetupCharacteristicIndicate()
        {
            _procedureCompleted = new TaskCompletionSource<bool>();
            byte[] value = [2]; //indicate type = 2
            var resp2 = _bluegigaApi.ble_cmd_attclient_attribute_write(ConnectionHandle, CharacteristicIndicateAttributeHandle, value);
            if (resp2 is null || resp2.Result != ble_error.ble_err_success)
            {
                BgErrorConversion.ConvertBluegigaError(resp2.Result);
            }
            AsyncContext.Run(() => Task.WhenAny(_procedureCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)));
            AsyncContext.Run(async () => await Task.Delay(250).ConfigureAwait(false));
        }

        /// <summary>
        /// Reads by type across the whole handle range 1 to 0xFFFF, and each result arrives as a
        /// read-by-type value event added to _characteristicsFound. Results that arrived before the
        /// timeout are accepted even without a completed procedure; only an empty list fails.
        /// </summary>
        private async Task GetCharacteristics()
        {
            _characteristicsFound.Clear();
            _procedureCompleted = new TaskCompletionSource<bool>();
            byte[] type = { 03, 40 };
            var resp1 = _bluegigaApi.ble_cmd_attclient_read_by_type(ConnectionHandle, 1, 0xFFFF, type);

            if (resp1 == null || resp1.Result != ble_error.ble_err_success)
            {
                BgErrorConversion.ConvertBluegigaError(resp1.Result);
            }

            await Task.WhenAny(_procedureCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)).ConfigureAwait(false);

            if (_characteristicsFound.Count == 0)
            {
                throw new OpenCommsException("No characteristic found");
            }
        }

        /// <summary>
        /// Requests every attribute group over the full handle range, and group-found events fill
        /// _servicesFound. A null response, or an empty list after the wait, throws
        /// OpenCommsException, which Connect's retry loop catches.
        /// </summary>
        private async Task GetServices()
        {
            _servicesFound.Clear();
            _procedureCompleted = new TaskCompletionSource<bool>();
            var type = new byte[] { 0x00, 0x28 };
            var resp1 = _bluegigaApi.ble_cmd_attclient_read_by_group_type(ConnectionHandle, 1, 0xFFFF, type);

            if (resp1 is null)
            {
                throw new OpenCommsException("Failed To Get Services");
            }

            if (resp1.Result != ble_error.ble_err_success)
            {
                BgErrorConversion.ConvertBluegigaError(resp1.Result);
            }

            await Task.WhenAny(_procedureCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)).ConfigureAwait(false);

            if (_servicesFound.Count == 0)
            {
                throw new OpenCommsException("Failed To Get Services");
            }
        }

        /// <summary>
        /// Issues find-information over the full handle range up to ten times and stops at the
        /// first run whose procedure completes successfully. Each try clears the list, so after ten
        /// timeouts only the last try's results count, and an empty list throws.
        /// </summary>
        private async Task GetDescriptions()
        {
            const int maxRetries = 10;
            int tryCount = 0;
            
            while (tryCount < maxRetries)
            {
                _descriptionsFound.Clear();
                _procedureCompleted = new TaskCompletionSource<bool>();
                
                var resp1 = _bluegigaApi.ble_cmd_attclient_find_information(ConnectionHandle, 1, 0xFFFF);
                
                if (resp1 == null)
                {
                    throw new OpenCommsException("No Descriptions found");
                }

                if (resp1.Result != ble_error.ble_err_success)
                {
                    BgErrorConversion.ConvertBluegigaError(resp1.Result);
                }

                await Task.WhenAny(_procedureCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)).ConfigureAwait(false);
                
                if (_procedureCompleted.Task.IsCompleted)
                {
                    break;
                }
                
                tryCount++;
            }

            if (_descriptionsFound.Count == 0)
            {
                throw new OpenCommsException("No Descriptions found");
            }
        }

        /// <summary>
        /// Version read from the peer after connecting; 0 when the read or the parse fails.
        /// </summary>
        public decimal BleChipVersion { get; private set; }

        /// <summary>
        /// Reads the attribute at handle 28 directly and parses its ASCII text as a decimal using
        /// the current culture. Text such as "1.5" gives 1.5, while unparseable text, a timeout or
        /// a rejected read yields 0.
        /// </summary>
        private async Task<decimal> GetBleChipVersion()
        {
            decimal bleChipVersion = default;
            _attributeValueReadComplete = new TaskCompletionSource<byte[]>();
            var resp1 = _bluegigaApi.ble_cmd_attclient_read_by_handle(ConnectionHandle, 28);
            if (resp1 == null || resp1.Result != ble_error.ble_err_success)
            {
                BgErrorConversion.ConvertBluegigaError(resp1.Result);
                return default;
            }
            await Task.WhenAny(_attributeValueReadComplete.Task, Task.Delay(MaxWaitForBluegigaDongle)).ConfigureAwait(false);
            if (_attributeValueReadComplete.Task is not null && 
                _attributeValueReadComplete.Task.IsCompleted && 
                _attributeValueReadComplete.Task.Result is not null)
            {
                _ = decimal.TryParse(System.Text.Encoding.ASCII.GetString(_attributeValueReadComplete.Task.Result), out bleChipVersion);
            }
            return bleChipVersion;
        }

        /// <summary>
        /// Drops the link and waits synchronously through AsyncContext.Run for the disconnected
        /// event or the dongle timeout. The finally block closes the dongle port whether or not the
        /// disconnect threw. A not-connected result is not reported; other codes go to
        /// BgErrorConversion.
        /// </summary>
        public void Disconnect()
        {
            ble_error connectionResult = ble_error.ble_err_success;
            try
            {
                if (_bluegigaApi.IsOpen)
                {
                    _disconnectCompleted = new TaskCompletionSource<int>();
                    connectionResult = _bluegigaApi.ble_cmd_connection_disconnect(ConnectionHandle).Result;
                    AsyncContext.Run(() => Task.WhenAny(_disconnectCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)));
                }
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogTrace("Something has gone wrong disconnecting form bluegiga");
                throw;
            }
            finally
            {
                _bluegigaApi?.Close();
            }
            if (connectionResult != ble_error.ble_err_not_connected)
            {
                BgErrorConversion.ConvertBluegigaError(connectionResult);
            }
        }

        /// <summary>
        /// Modbus messages are not supported over a BLE dongle; this always throws a NotSupportedException.
        /// </summary>
        /// <param name="msgBytes">The message bytes.</param>
        /// <returns>
        /// Never returns.
        /// </returns>
        public Task<Tuple<ModbusMessageReceive, long>> SendAndReceiveMessageAsync(ModbusMessageSend msgBytes)
        {
            throw new NotSupportedException("Modbus messages are not supported over a BLE dongle");
        }

        /// <summary>
        /// Sends the ascii request and waits for a response.
        /// </summary>
        /// <param name="messageToSend">The message.</param>
        /// <returns>
        /// Returns the received message and the delay between the device receiving the request and send the response.
        /// </returns>
        public async Task<Tuple<IOptibusMessageReceive, long>> SendAndReceiveMessageAsync(OptibusMessageAscii messageToSend)
        {
            // Cleared up front so that a status from an earlier reply cannot look current.
            IsOptistickSmartStatusValid = false;
            // Splits the request into chunks of at most 20 bytes, written in order. Each write
            // waits for its procedure-completed event or the dongle timeout before the next chunk
            // is sent.
            var dataListToSend = ProcessBytesForSending(messageToSend.MessageBytes.ToArray(), 20);
            var sendCount = dataListToSend.Count;
            ble_msg_attclient_attribute_write_rsp_t rsp = null;
            for (var n = 0; n < sendCount; n++)
            {
                _procedureCompleted = new TaskCompletionSource<bool>();
                rsp = _bluegigaApi.ble_cmd_attclient_attribute_write(ConnectionHandle, AttributeHandleToWriteOptibusTo, dataListToSend[n]);
                await Task.WhenAny(_procedureCompleted.Task, Task.Delay(MaxWaitForBluegigaDongle)).ConfigureAwait(false);
            }

            // rsp holds the response to the last chunk written, and that response is what the
            // checks below inspect.
            if (rsp is null)
            {
                throw new BgApiException("No response to command request");
            }

            var success = rsp.Result == ble_error.ble_err_success;
            if (!success)
            {
                throw new BgApiException($"Command was rejected by module with error {rsp.Result}");
            }

            // The buffers and the completion source are reset before waiting on the reply.
            _preMsg = new List<byte>();
            _wholeMsg = new List<byte>();
            _attributeUpdateCompleted = new TaskCompletionSource<bool>();

            var timeoutMillis = MaxWaitForDriveResponse;

            // A generation 2 request to drive address 255 waits the longer Optistick time.
            if (messageToSend is OptibusMessageGen2Send optiSendMessage && optiSendMessage.DriveAddress == 255)
            {
                timeoutMillis = MaxWaitForOptistickResponse;  
            }

            await Task.WhenAny(_attributeUpdateCompleted.Task, Task.Delay(timeoutMillis)).ConfigureAwait(false);

            if (_attributeUpdateCompleted.Task.IsCompleted)
            {
                // When the reply contains a carriage return, any '>' status marker is read and the
                // bytes after the carriage return are removed. Example: the bytes O, K, carriage
                // return, 1, A, '>' give status hex 1A, which is 26, and are trimmed to O, K,
                // carriage return. Without a carriage return the bytes pass through untouched and
                // no status is read.
                int index = _wholeMsg.IndexOf((byte)'\r');
                if (-1 != index)
                {
                    var gt = _wholeMsg.IndexOf((byte)'>');
                    if (-1 != gt)
                    {
                        byte[] statusArray = [_wholeMsg[gt - 2], _wholeMsg[gt - 1]];
                        OptistickSmartStatus = OptibusUtilities.AsciiBytesToInt(statusArray, numberBase: 16);
                        IsOptistickSmartStatusValid = true;
                    }
                    int countToRemove = _wholeMsg.Count - index - 1;
                    _wholeMsg.RemoveRange(index + 1, countToRemove);
                }
                // The delay element of the returned tuple is always 0, and a timeout returns null
                // instead of a tuple.
                var resultMessage = new OptibusMessageBuilder().BuildOptibusMessage(_wholeMsg.ToArray(), messageToSend.Generation);
                return new Tuple<IOptibusMessageReceive, long>(resultMessage, 0);
            }
            return null;
        }

        /// <summary>
        /// Cuts the message into consecutive chunks of actualMtu bytes, plus a shorter final chunk
        /// for any remainder. Example with 45 bytes and 20: two chunks of 20 (bytes 0 to 19 and 20
        /// to 39) and one of 5; with exactly 40 bytes no remainder chunk is added. A message no
        /// longer than actualMtu is returned as its original array in a one-element list.
        /// </summary>
        private static List<byte[]> ProcessBytesForSending(byte[] messageBytes, int actualMtu = 20)
        {
            if (messageBytes.Length <= actualMtu)
            {
                return new List<byte[]>() { messageBytes };
            }
            int indexStart = 0;
            List<byte[]> dataListToSend = new List<byte[]>();
            for (int count = 0; count < (messageBytes.Length / actualMtu); count++)
            {
                byte[] buffer = new byte[actualMtu];
                Array.Copy(messageBytes, indexStart, buffer, 0, actualMtu);
                indexStart += actualMtu;
                dataListToSend.Add(buffer);
            }
            int remaining = messageBytes.Length % actualMtu;
            if (remaining == 0)
            {
                return dataListToSend;
            }
            byte[] bufferRemaining = new byte[remaining];
            Array.Copy(messageBytes, indexStart, bufferRemaining, 0, remaining);
            dataListToSend.Add(bufferRemaining);
            return dataListToSend;
        }

        /// <summary>
        /// Set from the two hex characters before '&gt;' in a reply. It is only meaningful while
        /// IsOptistickSmartStatusValid is true, and each new send clears that flag.
        /// </summary>
        public int OptistickSmartStatus { get; set; }
        public bool IsOptistickSmartStatusValid { get; set; }
        #endregion
    }
}
