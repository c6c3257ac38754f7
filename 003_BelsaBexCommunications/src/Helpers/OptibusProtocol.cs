/*
 * Sends Optibus ASCII messages of two generations over a serial stream and reads back the device's
 * reply. Gen2 IO, power and BLE chip messages take dedicated paths that read fixed-size headers.
 * Every other message goes through SendMessageAscii. That path first picks the reply start flag,
 * which can write the send flag into byte 0 and change PreferredSlotIndex. When the sync status is
 * Unknown it runs sync discovery, then writes the message and scans the input byte by byte for a
 * reply ending in a carriage return. SyncSetting and PreferredSlotIndex are shared state: the
 * Configure methods reset them, and sync discovery, reply scanning and error handling change them
 * as traffic is seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Helpers
{
    /// <summary>
    /// One instance holds a single stream plus the sync status, slot and wait time for it, and
    /// every send path reads and updates these same fields.
    /// </summary>
    class OptibusProtocol
    {
        #region Fields and constants
        /// <summary>
        /// Default reply window in milliseconds, used whenever a caller passes a timeout of 0; the
        /// Configure methods set it to 150 for serial and 1500 for Bluetooth classic.
        /// </summary>
        private int MaxWaitForResponse { get; set; } = 150;
        /// <summary>
        /// Slot used to build send flags and self-sync bytes; sync frames are matched against it as
        /// an ASCII digit, the slot value plus 48 (0x30).
        /// </summary>
        private int PreferredSlotIndex { get; set; } = SyncInformation.Slot2;
        /// <summary>
        /// Used both as the port's read/write timeouts in UpdateStream and as the cancellation
        /// deadline in Read.
        /// </summary>
        private const int ReadTimeOut = 500;
        private readonly OptibusMessageBuilder _builder = new();
        private ISerialStream _connectionSerialPort = new SerialPortAdapter();
        /// <summary>
        /// Milliseconds DiscoverSync listens for an external sync frame before giving up.
        /// </summary>
        private const int MaxWaitForSync = 120;
        /// <summary>
        /// Milliseconds HandleMsgThatDoesNotSupportSync waits for the line to stay quiet.
        /// </summary>
        private const int MinWaitForSync = 20;
        private ConnectionSyncSupportStatus _syncSetting;
        private ConnectionSyncSupportStatus SyncSetting
        {
            get => _syncSetting;
            set
            {
                if (value != _syncSetting)
                    _syncSetting = value;
            }
        }
        #endregion Fields and constants

        /// <summary>
        /// Swaps in a new stream and sets its timeouts; sync status, slot and wait time are left as
        /// they were, and only the Configure methods reset them.
        /// </summary>
        public void UpdateStream(ISerialStream serialPort)
        {
            _connectionSerialPort = serialPort;
            _connectionSerialPort.ReadTimeout = ReadTimeOut;
            _connectionSerialPort.WriteTimeout = ReadTimeOut;
        }

        /// <summary>
        /// A USB serial link is marked as never syncing, so sync discovery and device checks are
        /// skipped. Any other serial link starts as Unknown, so the next ASCII send runs discovery
        /// first.
        /// </summary>
        public void ConfigureForSerial()
        {
            if (_connectionSerialPort.IsUsb)
                SyncSetting = ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync;
            else
                SyncSetting = ConnectionSyncSupportStatus.Unknown;
            MaxWaitForResponse = 150;
            PreferredSlotIndex = SyncInformation.Slot2;
        }

        /// <summary>
        /// Bluetooth classic never syncs, gets a ten times longer reply window and uses slot 0.
        /// </summary>
        public void ConfigureForBtClassic()
        {
            SyncSetting = ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync;
            MaxWaitForResponse = 1500;
            PreferredSlotIndex = SyncInformation.Slot0;
        }

        /// <summary>
        /// Routing order matters: the IO test comes first, then power, then the BLE chip interface.
        /// A message matching more than one test takes the first matching path. The timeOut
        /// argument is used only on the ASCII path; the other paths rely on Read's 500 ms deadline.
        /// </summary>
        public async Task<IOptibusMessageReceive> SendMessage(OptibusMessageGen2Send msg, int timeOut)
        {
            // Gen2 specific
            var processAsIoMsg = msg.Type == MsgType.Io || msg.ToString().StartsWith(":");
            var processAsPower = msg.Type == MsgType.Power || msg.ToString().StartsWith("S");

            if (processAsIoMsg)
                return await SendIoMsg(msg).ConfigureAwait(false);
            if (processAsPower)
                return await SendPowerMsg(msg).ConfigureAwait(false);
            if (msg is IBleChipMsg bleChipMsg)
                return await SendBleChipFirmware(msg.MessageBytes.ToArray(), bleChipMsg.ExpectedReceiveLength()).ConfigureAwait(false);
            return await SendMessageAscii(msg, timeOut).ConfigureAwait(false);
        }

        /// <summary>
        /// Gen1 messages always use the sync-aware ASCII path.
        /// </summary>
        public Task<IOptibusMessageReceive> SendMessage(OptibusMessageGen1Send msg, int timeOut)
        {
            return SendMessageAscii(msg, timeOut);
        }

        /// <summary>
        /// On a read, write or unexpected failure, SyncSetting returns to Unknown so the next call
        /// re-runs discovery. A generation mismatch leaves the status as it was. A null result
        /// becomes NoResponseException, so callers never receive null.
        /// </summary>
        private async Task<IOptibusMessageReceive> SendMessageAscii(OptibusMessageAscii oBusMessageToWrite, int timeOut)
        {
            IOptibusMessageReceive? msgReceived;

            // Must run before the sync check, because it can overwrite byte 0 of the message and
            // move PreferredSlotIndex, which discovery and self-sync then use.
            PrepareStartFlagForMessage(oBusMessageToWrite, out var expectedReturnStartFlag);

            // A message that cannot sync downgrades the status to NoSync, unless the connection is
            // already marked as never syncing. This also keeps needSyncCheck false for such a
            // message.
            var messageSupportSync = oBusMessageToWrite.MessageSupportsSyncing();
            if (!messageSupportSync && SyncSetting != ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync)
                SyncSetting = ConnectionSyncSupportStatus.NoSync;

            // The second clause holds whenever the first does, so this is true exactly when the
            // status is Unknown.
            var needSyncCheck =
                SyncSetting == ConnectionSyncSupportStatus.Unknown
                && SyncSetting != ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync;

            try
            {
                msgReceived = await ProcessMessageAsync(oBusMessageToWrite, timeOut, needSyncCheck, messageSupportSync, expectedReturnStartFlag).ConfigureAwait(false);
            }
            catch (CommsReadException)
            {
                BelsaBexCommunicationsLogger.LogError("Cannot read data from serial port {0}", _connectionSerialPort.PortName);
                SyncSetting = ConnectionSyncSupportStatus.Unknown;
                throw;
            }
            catch (IOException)
            {
                BelsaBexCommunicationsLogger.LogError("Cannot write to serial port {0}", _connectionSerialPort.PortName);

                SyncSetting = ConnectionSyncSupportStatus.Unknown;

                throw;
            }
            catch (GenerationMisMatchException)
            {
                BelsaBexCommunicationsLogger.LogError("Generation mismatch on serial port {0}", _connectionSerialPort.PortName);
                msgReceived = null;
                throw;
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Something went wrong with serial port {0}", _connectionSerialPort.PortName);
                SyncSetting = ConnectionSyncSupportStatus.Unknown;
                throw;
            }
            finally
            {
                // SendMessageAndGetResponse raises the thread to Highest in ExternalSync and can
                // return early without lowering it, so the priority is restored here on every
                // exit.
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }

            return msgReceived ?? throw new NoResponseException();
        }

        /// <summary>
        /// When the status is Unknown, CheckForSync settles it to ExternalSync or SelfSync.
        /// CheckForDevice then throws if a complete frame with the expected reply flag shows up
        /// before anything has been written.
        /// </summary>
        private async Task<IOptibusMessageReceive?> ProcessMessageAsync(OptibusMessageAscii oBusMessageToWrite, int timeOut, bool needSyncCheck, bool messageSupportSync, byte expectedReturnStartFlag)
        {
            if (needSyncCheck)
            {
                await CheckForSync(messageSupportSync, oBusMessageToWrite.Generation).ConfigureAwait(false);
                await CheckForDevice(expectedReturnStartFlag, oBusMessageToWrite.Generation).ConfigureAwait(false);
            }

            try
            {
                // Up to three attempts, but only while the status stays ExternalSync and nothing
                // has come back. A missed sync frame makes DiscoverSync switch the status to
                // SelfSync, which ends the loop after that attempt. Other modes make a single
                // attempt, since SelfSync retries inside SendMessageAndGetResponse.
                var retryCount = 3;
                IOptibusMessageReceive? res;
                do
                {
                    res = await SendMessageAndGetResponse(oBusMessageToWrite,
                        expectedReturnStartFlag, timeOut == 0 ? MaxWaitForResponse : timeOut).ConfigureAwait(false);
                    retryCount--;
                } while (res == null && (SyncSetting == ConnectionSyncSupportStatus.ExternalSync && retryCount > 0));
                return res;
            }
            catch
            {
                // Any failure here, including from the sync checks, resets the status so the next
                // message starts discovery again.
                SyncSetting = ConnectionSyncSupportStatus.Unknown;
                throw;
            }
        }

        #region Gen2 messages

        /// <summary>
        /// Both buffers are cleared so stale bytes cannot be mistaken for the reply. The reply
        /// starts with a 13-byte header. If the header ends with 'T', it is the whole reply and is
        /// built as a generation 2 message.
        /// </summary>
        private async Task<IOptibusMessageReceive?> SendPowerMsg(OptibusMessageGen2Send gen2Send)
        {
            _connectionSerialPort.DiscardOutBuffer();
            _connectionSerialPort.DiscardInBuffer();

            var msgBytesToWrite = gen2Send.MessageBytes.ToArray();
            await _connectionSerialPort.WriteAsync(msgBytesToWrite, 0, msgBytesToWrite.Length).ConfigureAwait(false);

            var buffer = new byte[13];
            await Read(buffer).ConfigureAwait(false);
            if (buffer[^1] == (byte) 'T')
                return _builder.BuildOptibusMessage(buffer, 2);
            using var reader = new AsciiReader(buffer);

            // A longer reply must begin with 'S'. The second character is skipped, and the next
            // field, read by AsciiReader.ReadByte, gives the remaining length as (value - 4) * 2.
            // For example, a value of 10 means 12 more bytes. A value below 4 makes the length
            // negative and the array allocation throws.
            var startFlag = reader.ReadChar();
            if (startFlag != 'S')
                throw new UnExpectedCommsException();
            _ = reader.ReadChar();
            var responseLength = (reader.ReadByte() - 4) * 2;
            var newBuffer = new byte[responseLength];
            await Read(newBuffer).ConfigureAwait(false);

            // Header and remainder are joined so the builder receives the full frame.
            var allBytes = new List<byte>();
            allBytes.AddRange(buffer);
            allBytes.AddRange(newBuffer);

            return _builder.BuildOptibusMessage(allBytes.ToArray(), 2);
        }

        /// <summary>
        /// Fills the buffer until it is full or the 500 ms deadline passes. Reads cut short by
        /// cancellation are swallowed, and the loop ends once the token is cancelled. Only a read
        /// that got no bytes at all throws NoResponseException; a partial read returns quietly with
        /// trailing zeros. An empty buffer returns at once.
        /// </summary>
        private async Task Read(byte[] buffer)
        {
            var bytesRead = 0;
            using var cancellationTokenSource = new CancellationTokenSource(ReadTimeOut);
            var token = cancellationTokenSource.Token;
            // When the deadline fires, the port's input buffer is discarded. Disposing the
            // registration on exit stops the callback from firing after the method has returned.
            await using var ignored = token.Register(() => _connectionSerialPort.DiscardInBuffer())
                .ConfigureAwait(false);
            while (!token.IsCancellationRequested && bytesRead != buffer.Length)
                try
                {
                    bytesRead += await _connectionSerialPort.ReadAsync(buffer, bytesRead, buffer.Length - bytesRead,
                        cancellationTokenSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            if (buffer.Length > 0 && bytesRead == 0)
                throw new NoResponseException();
        }

        /// <summary>
        /// The header must start with ':'. The next field times two gives the length of the
        /// remainder; for example, 5 means 10 bytes. A 24-bit field is skipped. The remainder is
        /// read only when the following byte equals 2; otherwise the 13-byte header alone is built
        /// as the reply.
        /// </summary>
        private async Task<IOptibusMessageReceive?> SendIoMsg(OptibusMessageGen2Send gen2Send)
        {
            _connectionSerialPort.DiscardOutBuffer();
            _connectionSerialPort.DiscardInBuffer();

            var msgBytesToWrite = gen2Send.MessageBytes.ToArray();
            await _connectionSerialPort.WriteAsync(msgBytesToWrite, 0, msgBytesToWrite.Length).ConfigureAwait(false);
            var buffer = new byte[13];
            await Read(buffer).ConfigureAwait(false);
            using var reader = new AsciiReader(buffer);
            var startFlag = reader.ReadChar();
            if (startFlag != ':')
                throw new UnExpectedCommsException();

            var responseLength = reader.ReadByte() * 2;
            _ = reader.ReadInt24();

            var notes = reader.ReadByte();
            if (notes != 2)
                return _builder.BuildOptibusMessage(buffer, 2);

            var newBuffer = new byte[responseLength];
            await Read(newBuffer).ConfigureAwait(false);

            var allBytes = new List<byte>();
            allBytes.AddRange(buffer);
            allBytes.AddRange(newBuffer);

            return _builder.BuildOptibusMessage(allBytes.ToArray(), 2);
        }

        /// <summary>
        /// Raw bytes are written with no start flag handling and no sync. After a 5 ms pause
        /// exactly expectedLength bytes are awaited, and whatever arrived within Read's deadline is
        /// wrapped in BleChipReceive.
        /// </summary>
        private async Task<IOptibusMessageReceive> SendBleChipFirmware(byte[] msgBytes, int expectedLength)
        {
            _connectionSerialPort.DiscardOutBuffer();
            _connectionSerialPort.DiscardInBuffer();

            await _connectionSerialPort.WriteAsync(msgBytes, 0, msgBytes.Length).ConfigureAwait(false);
            await Task.Delay(5).ConfigureAwait(false);
            var buffer = new byte[expectedLength];
            await Read(buffer).ConfigureAwait(false);

            return new BleChipReceive(buffer);
        }

        #endregion

        #region Various helper functions

        /// <summary>
        /// The expected reply flag is chosen by runtime type; any message that is neither Gen1 nor
        /// Gen2 is rejected with ArgumentOutOfRangeException.
        /// </summary>
        private void PrepareStartFlagForMessage(OptibusMessageAscii oBusMessageToWrite,
            out byte expectedReturnStartFlag)
        {
            expectedReturnStartFlag = oBusMessageToWrite switch
            {
                OptibusMessageGen1 gen1 => HandleGen1Message(gen1),
                OptibusMessageGen2 gen2 => HandleGen2Message(gen2),
                _ => throw new ArgumentOutOfRangeException(nameof(oBusMessageToWrite), "Unknown message generation!"),
            };
        }

        /// <summary>
        /// A nonzero byte 0 counts as an already chosen flag and is itself returned as the reply
        /// flag. A zero byte 0 gets the slot 2 send flag written in, forces slot 2 and expects the
        /// slot 2 receive flag.
        /// </summary>
        private byte HandleGen1Message(OptibusMessageGen1 gen1)
        {
            if (gen1.MessageBytes[0] != 0)
                return gen1.MessageBytes[0];
            PreferredSlotIndex = SyncInformation.Slot2;
            gen1.MessageBytes[0] = OptibusMessageGen1.StartFlag2Send;
            return OptibusMessageGen1.StartFlag2Receive;
        }

        /// <summary>
        /// BLE chip messages get 0, which GetOptibusResponse would reject, so they must go through
        /// SendBleChipFirmware. A preset byte 0 is looked up; a zero byte 0 is filled from the
        /// preferred slot.
        /// </summary>
        private byte HandleGen2Message(OptibusMessageGen2 gen2)
        {
            if (gen2 is IBleChipMsg)
                return 0;
            return gen2.MessageBytes[0] != 0
                ? SetExpectedReturnStartFlagForGen2(gen2.MessageBytes[0])
                : SetStartFlagForGen2(gen2);
        }

        /// <summary>
        /// Writes the send flag for the current slot into byte 0 without changing the slot; any
        /// slot value other than 0 or 1 falls back to slot 2 flags.
        /// </summary>
        private byte SetStartFlagForGen2(OptibusMessageGen2 gen2)
        {
            switch (PreferredSlotIndex)
            {
                case SyncInformation.Slot0:
                    gen2.MessageBytes[0] = OptibusMessageGen2.StartFlag0Send;
                    // Slot 0 returns StartFlag0Receive as the expected receive flag.
                    return OptibusMessageGen2.StartFlag0Receive;
                case SyncInformation.Slot1:
                    gen2.MessageBytes[0] = OptibusMessageGen2.StartFlag1Send;
                    return OptibusMessageGen2.StartFlag1Receive;
                case SyncInformation.Slot2:
                default:
                    gen2.MessageBytes[0] = OptibusMessageGen2.StartFlag2Send;
                    return OptibusMessageGen2.StartFlag2Receive;
            }
        }

        /// <summary>
        /// Maps each known send flag to its reply flag and its slot. The show-address flag shares
        /// slot 0's reply flag, and both Optistick send flags expect the Optistick reply flag on
        /// slot 2.
        /// </summary>
        private byte SetExpectedReturnStartFlagForGen2(byte startFlag)
        {
            var startToReceiveList = new Dictionary<byte, (byte ReceiveStartFlag, int SlotId)>
            {
                { OptibusMessageGen2.StartFlag0Send, (OptibusMessageGen2.StartFlag0Receive, SyncInformation.Slot0) },
                {
                    OptibusMessageGen2.StartFlag0ShowAddressSend,
                    (OptibusMessageGen2.StartFlag0Receive, SyncInformation.Slot0)
                },
                { OptibusMessageGen2.StartFlag1Send, (OptibusMessageGen2.StartFlag1Receive, SyncInformation.Slot1) },
                { OptibusMessageGen2.StartFlag2Send, (OptibusMessageGen2.StartFlag2Receive, SyncInformation.Slot2) },
                { OptibusMessageGen2.StartFlagOptistickSend, (OptibusMessageGen2.StartFlagOptistickReceive, SyncInformation.Slot2) },
                { OptibusMessageGen2.StartFlagOptistickSmartProgramming, (OptibusMessageGen2.StartFlagOptistickReceive, SyncInformation.Slot2) },
            };
            // A known flag also moves PreferredSlotIndex, so later sync frames and self-sync bytes
            // use that slot.
            if (startToReceiveList.TryGetValue(startFlag, out var value))
            {
                PreferredSlotIndex = value.SlotId;
                return value.ReceiveStartFlag;
            }

            // An unknown flag forces slot 2, and the reply is expected to start with the same byte
            // that was sent.
            PreferredSlotIndex = SyncInformation.Slot2;
            return startFlag;
        }

        /// <summary>
        /// Listens for up to MaxWaitForResponse before sending. If a full reply-shaped frame
        /// arrives anyway, it throws UnExpectedCommsException.
        /// </summary>
        private async Task CheckForDevice(byte expectedReturnStartFlag, int messageGeneration)
        {
            if (SyncSetting == ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync)
                return;

            if (await IsDeviceInSyncSlot(expectedReturnStartFlag, messageGeneration).ConfigureAwait(false))
                throw new UnExpectedCommsException();
        }

        /// <summary>
        /// Sync-capable messages run discovery; other messages only require the line to be quiet.
        /// </summary>
        private async Task CheckForSync(bool messageSupportSyncing, int messageGeneration)
        {
            if (SyncSetting == ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync)
                return;
            if (messageSupportSyncing)
                await HandleMsgThatSupportsSync(messageGeneration).ConfigureAwait(false);
            else
                HandleMsgThatDoesNotSupportSync();
        }

        /// <summary>
        /// Sets ExternalSync when a valid sync frame was seen and SelfSync otherwise. The detected
        /// generation can be nonzero even without a confirmed frame, for example when a start
        /// character arrived but the window closed first, and any nonzero generation that differs
        /// from the message's throws GenerationMisMatchException.
        /// </summary>
        private async Task HandleMsgThatSupportsSync(int messageGeneration)
        {
            int syncGeneration;
            try
            {
                var syncInfo = await DiscoverExternalSync().ConfigureAwait(false);
                syncGeneration = syncInfo.SyncGeneration;
                SyncSetting = syncInfo.IsSyncDetected
                    ? ConnectionSyncSupportStatus.ExternalSync
                    : ConnectionSyncSupportStatus.SelfSync;
            }
            catch (CommsReadException)
            {
                BelsaBexCommunicationsLogger.LogError("Cannot read from serial port {portName}", _connectionSerialPort.PortName);
                throw;
            }

            if (syncGeneration > 0 && messageGeneration != syncGeneration)
                throw new GenerationMisMatchException(messageGeneration, syncGeneration);
        }

        /// <summary>
        /// Clears the input, waits 20 ms, and treats any byte arriving in that time as unexpected
        /// traffic.
        /// </summary>
        private void HandleMsgThatDoesNotSupportSync()
        {
            _connectionSerialPort.DiscardInBuffer();
            Thread.Sleep(MinWaitForSync);
            if (_connectionSerialPort.BytesToRead > 0)
                throw new UnExpectedCommsException();
        }

        /// <summary>
        /// Priority is raised while listening, and the finally block lowers it again even if
        /// reading throws.
        /// </summary>
        private async Task<bool> IsDeviceInSyncSlot(byte expectedReturnStartFlag,
            int expectedGeneration)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            try
            {
                return await GetOptibusResponse(expectedReturnStartFlag, MaxWaitForResponse, expectedGeneration).ConfigureAwait(false) != null;
            }
            finally
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }
        }

        /// <summary>
        /// Reads serial port looking for external sync messages
        /// once detect, the sync status is changed accordingly
        /// Returns the generation detected or 0
        /// </summary>
        /// <returns>Sync information holding the generation detected</returns>
        /// <exception cref="LostConnectionException"></exception>
        internal async Task<DiscoverSyncInfo> DiscoverExternalSync()
        {
            // A closed port throws InvalidOperationException, but the catch-all turns it and any
            // other failure except timeouts and FileNotFoundException into CommsReadException. A
            // timeout counts as no sync; FileNotFoundException becomes LostConnectionException.
            try
            {
                if (SyncSetting == ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync)
                    return new DiscoverSyncInfo { SyncGeneration = 0, IsSyncDetected = false };

                if (!_connectionSerialPort.IsOpen)
                    throw new InvalidOperationException("Serial port not open");

                return await DiscoverSync().ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                return new DiscoverSyncInfo { SyncGeneration = 0, IsSyncDetected = false };
            }
            catch (FileNotFoundException fnf)
            {
                throw new LostConnectionException("Lost connection", fnf);
            }
            catch
            {
                throw new CommsReadException();
            }
        }

        /// <summary>
        /// Polls the input for MaxWaitForSync ms, one byte at a time, to find a complete sync frame
        /// for the preferred slot. A Gen1 or Gen2 start character always starts a new frame and
        /// records its generation, even in the middle of another frame. Bytes that arrive while no
        /// frame is open are ignored.
        /// </summary>
        private async Task<DiscoverSyncInfo> DiscoverSync()
        {
            var detectedSyncInfo = new DiscoverSyncInfo { SyncGeneration = 0 };
            _connectionSerialPort.DiscardInBuffer();
            var bytesReceived = new List<byte>();
            var isHeadReceived = false;
            var isEndReceived = false;
            var input = new byte[1];

            var breakoutTime =
                DateTime.UtcNow.AddMilliseconds(MaxWaitForSync);
            try
            {
                while (DateTime.UtcNow < breakoutTime)
                    if (_connectionSerialPort.BytesToRead > 0)
                    {
                        var bytesRead = await _connectionSerialPort.ReadAsync(input, 0, 1).ConfigureAwait(false);

                        if (bytesRead == 1)
                        {
                            if (SyncInformation.Gen1StartChar == input[0])
                            {
                                isHeadReceived = true;
                                bytesReceived = new List<byte>();
                                detectedSyncInfo.SyncGeneration = SyncInformation.Gen1;
                            }
                            else if (SyncInformation.Gen2StartChar == input[0])
                            {
                                isHeadReceived = true;
                                bytesReceived = new List<byte>();
                                detectedSyncInfo.SyncGeneration = SyncInformation.Gen2;
                            }

                            if (isHeadReceived)
                            {
                                // The start character is stored too, so the count includes it and
                                // the slot digit is the frame's second byte.
                                bytesReceived.Add(input[0]);

                                // The second byte must be the slot as an ASCII digit. For example,
                                // slot value 2 needs byte 50 ('2'); otherwise the frame is dropped
                                // until the next start character.
                                if (bytesReceived.Count == 2 && PreferredSlotIndex + 48 != input[0])
                                    isHeadReceived = false;
                                else
                                {
                                    if (SyncInformation.CarriageReturnSendInHex == input[0])
                                        isEndReceived = true;
                                    if (isEndReceived)
                                    {
                                        // A frame is complete when its carriage return arrives,
                                        // and it is accepted only if the total length, start
                                        // character and carriage return included, is 18 for Gen2
                                        // or 14 for Gen1. Only then is the checksum compared and
                                        // the search stopped.
                                        var expectedSequenceLength = detectedSyncInfo.SyncGeneration ==
                                                                     SyncInformation.Gen2
                                            ? 18
                                            : 14;

                                        if (bytesReceived.Count == expectedSequenceLength)
                                        {
                                            var isSyncMatch =
                                                CompareSyncChecksum(bytesReceived);
                                            detectedSyncInfo.IsSyncDetected = isSyncMatch;
                                            break;
                                        }

                                        // A carriage return at the wrong length discards the frame
                                        // and clears the generation, then the search continues.
                                        bytesReceived = new List<byte>();
                                        isHeadReceived = false;
                                        isEndReceived = false;
                                        detectedSyncInfo.SyncGeneration = 0;
                                    }
                                }
                            }
                        }
                    }
            }
            catch
            {
                // Read errors are logged and swallowed, so discovery always ends by settling the
                // status below.
                BelsaBexCommunicationsLogger.LogError("Error reading sync message from serial port {portName}", _connectionSerialPort.PortName);
            }

            // Without a confirmed frame the connection falls back to SelfSync, meaning this side
            // then writes its own sync bytes before each message.
            SyncSetting = detectedSyncInfo.IsSyncDetected
                ? ConnectionSyncSupportStatus.ExternalSync
                : ConnectionSyncSupportStatus.SelfSync;
            return detectedSyncInfo;
        }

        /// <summary>
        /// The checksum is computed from offset 1 with length count minus 4, leaving out the start
        /// character and the three footer bytes. The two characters before the final carriage
        /// return are decoded as the supplied value. For an 18-byte frame, those are the characters
        /// at indices 15 and 16.
        /// </summary>
        private bool CompareSyncChecksum(IEnumerable<byte> data)
        {
            var dataBytes = data.ToArray();
            var sizeOfMessageInBytes = dataBytes.Length - 4; // remove footer
            var checkSum =
                OptibusMessageAscii.CalculateChecksum(dataBytes, 1, sizeOfMessageInBytes);
            using var reader =
                new AsciiReader(new[] { dataBytes[^3], dataBytes[^2] });
            var suppliedChecksum = reader.ReadByte();
            return suppliedChecksum == checkSum;
        }


        /// <summary>
        /// In ExternalSync the write waits until this slot's sync frame is seen. If no frame
        /// arrives, null is returned without writing, and DiscoverSync has by then switched the
        /// status to SelfSync. A frame from the other generation throws.
        /// </summary>
        private async Task<IOptibusMessageReceive?> SendMessageAndGetResponse(OptibusMessageAscii dataToWrite,
            byte expectedReturnStartFlag, int maxWaitForResponse)
        {
            IOptibusMessageReceive? readOptibusMessage = null;

            if (SyncSetting is ConnectionSyncSupportStatus.ExternalSync)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                var result = await DiscoverExternalSync().ConfigureAwait(false);
                if (!result.IsSyncDetected)
                    return null;
                if (result.SyncGeneration != dataToWrite.Generation)
                    throw new GenerationMisMatchException(dataToWrite.Generation, result.SyncGeneration);
            }

            // An Unknown status at this point means nothing is written and null is returned.
            if (SyncSetting == ConnectionSyncSupportStatus.Unknown)
                return null;


            // In SelfSync the sequence is: sync, message, then sync again before each read
            // attempt. At most two reads are made, with 8 ms between them. NoSync and no-sync
            // connections make a single read.
            if (SyncSetting == ConnectionSyncSupportStatus.SelfSync)
                await SendSyncMsg(dataToWrite.Generation).ConfigureAwait(false);

            await _connectionSerialPort.WriteAsync(dataToWrite.MessageBytes.ToArray(), 0, dataToWrite.MessageBytes.ToArray().Length).ConfigureAwait(false);

            var syncCheck = SyncSetting is ConnectionSyncSupportStatus.SelfSync or ConnectionSyncSupportStatus
                .ExternalSync;

            var selfSyncRetryCounter = 0;
            //If message write has been synced with external sync, only send message once to remain in sync
            var maxSyncCount = SyncSetting == ConnectionSyncSupportStatus.SelfSync ? 2 : 1;

            do
            {
                //send message again if message unsuccessful & are self syncing
                if (SyncSetting == ConnectionSyncSupportStatus.SelfSync)
                    await SendSyncMsg(dataToWrite.Generation).ConfigureAwait(false);

                // A message with drive address 71 is written but no reply is read, so the caller
                // ends up with NoResponseException.
                if (dataToWrite.DriveAddress == 71)
                    return null;

                try
                {
                    // A timeout while reading counts as no reply and leads to a retry when retries
                    // remain; any other error is logged and rethrown.
                    readOptibusMessage = await GetOptibusResponse(expectedReturnStartFlag, maxWaitForResponse,
                        dataToWrite.Generation).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                }
                catch
                {
                    BelsaBexCommunicationsLogger.LogError("Cannot read drive data from serial port {portName}", _connectionSerialPort.PortName);
                    throw;
                }

                // GetOptibusResponse can switch SelfSync to ExternalSync on seeing a sync start
                // character, and from then on a single read is made and priority is restored.
                if (SyncSetting == ConnectionSyncSupportStatus.ExternalSync)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                    break;
                }

                if (readOptibusMessage == null) Thread.Sleep(8);

                selfSyncRetryCounter++;
            } while (syncCheck && selfSyncRetryCounter < maxSyncCount && readOptibusMessage == null);

            return readOptibusMessage;
        }

        /// <summary>
        /// Self-sync bytes depend on the generation and the current slot; a null result writes
        /// nothing.
        /// </summary>
        private async Task SendSyncMsg(int generation)
        {
            var syncBytes = new SyncInformation(generation, PreferredSlotIndex).SelfSyncBytes;
            if (syncBytes != null)
                await _connectionSerialPort.WriteAsync(syncBytes, 0, syncBytes.Length).ConfigureAwait(false);
        }

        #endregion Various helper functions

        /// <summary>
        /// Scans input until waitTime ms pass, collecting a reply that starts with the expected
        /// flag and ends with a carriage return. A zero flag is rejected up front. Any later byte
        /// equal to the flag clears what was collected and starts over. The input buffer is
        /// discarded on every exit, including exceptions, and null means no complete reply.
        /// </summary>
        private async Task<IOptibusMessageReceive?> GetOptibusResponse(byte expectedReturnStartFlag, int waitTime,
            int expectedMessageGeneration)
        {
            if (expectedReturnStartFlag == 0)
                throw new OptibusInvalidCmdException("Optibus must have a start flag");
            var isEndFound = false;
            var breakoutTime = DateTime.UtcNow.AddMilliseconds(waitTime);
            var replyBytes = new List<byte>();

            try
            {
                var isStartFound = false;
                var isSyncStartFound = false;
                var isSyncSlotFound = false;

                var buffer = new byte[1];
                while (DateTime.UtcNow < breakoutTime)
                {
                    if (_connectionSerialPort.BytesToRead > 0)
                    {
                        await Read(buffer).ConfigureAwait(false);
                        var inByte = buffer[0];

                        if (inByte == expectedReturnStartFlag)
                        {
                            replyBytes.Clear();
                            isStartFound = true;
                        }

                        if (!isStartFound)
                        {
                            // Bytes that arrive before the reply flag are ignored, except that
                            // they can reveal sync traffic. In SelfSync, a sync start character
                            // shows an external sync source and switches to ExternalSync.
                            switch (SyncSetting)
                            {
                                case ConnectionSyncSupportStatus.Unknown:
                                case ConnectionSyncSupportStatus.NoSync:
                                case ConnectionSyncSupportStatus.ConnectionDoesNotSupportSync:
                                    continue;
                                case ConnectionSyncSupportStatus.SelfSync:

                                    if (inByte == SyncInformation.Gen2StartChar || inByte == SyncInformation.Gen1StartChar)
                                        SyncSetting = ConnectionSyncSupportStatus.ExternalSync;
                                    continue;
                                case ConnectionSyncSupportStatus.ExternalSync:
                                    if (inByte == SyncInformation.Gen2StartChar ||
                                        inByte == SyncInformation.Gen1StartChar)
                                    {
                                        // Set when the byte after a sync start character was this
                                        // slot's digit. A following sync start character therefore
                                        // means this slot's turn ended without a reply.
                                        if (isSyncSlotFound) /*reply was received already*/
                                            return null;
                                        isSyncStartFound = true;
                                        continue;
                                    }

                                    if (!isSyncStartFound)
                                        continue;
                                    //the byte after the sync startchar will be the slot, next byte may reveal next message after sync msg - see above ^^
                                    if (PreferredSlotIndex == inByte - 0x30)
                                        isSyncSlotFound = true;
                                    else
                                        isSyncSlotFound = false;
                                    isSyncStartFound = false;
                                    continue;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }

                        // The start flag and the closing carriage return are both kept in the
                        // bytes passed to the builder.
                        replyBytes.Add(inByte);

                        if (inByte == OptibusMessageGen1.CarriageReturn)
                        {
                            isEndFound = true;
                            break;
                        }
                    }
                }
            }
            finally
            {
                _connectionSerialPort.DiscardInBuffer(); //Flush the Buffer! :-)
            }

            // Only a reply terminated by a carriage return is built, using the generation the
            // caller expects; a timed-out partial reply yields null.
            return isEndFound != false ? _builder.BuildOptibusMessage(replyBytes.ToArray(), expectedMessageGeneration) : null;
        }
    }
}
