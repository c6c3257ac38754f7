/*
 * Talks to an Optistick Smart over Bluetooth LE or a serial link. It reads device information,
 * reads group 0 drive parameters, sends special commands (lock, pairing code, name, erase, reboot,
 * LED control) and updates firmware over serial. Most device exchanges go through
 * WriteToOptistick, which retries only on unexpected-comms errors. UpdateAsync first calls
 * LookForOptistickViaSerial to learn whether the device is already in primary bootloader mode. It
 * then parses every given file and flashes in a fixed order: bootloader, then app, then BLE chip.
 * All stages share one ProgressModel whose Maximum is the total message count.
 */
using System.Text;

using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.FileUtilities;

namespace BelsaBex.Communications.Option.Generation_2
{
	/// <summary>
	/// Optistick Second generation communications for optistick smart
	/// </summary>
	public class OptistickSmart : OptistickStorageGen2
	{
		/// <summary>
		/// Built in the constructor from the same connection; UpdateAsync uses it to turn a BLE
		/// chip file into raw messages and hands it to UpdateBleChipFirmware to write them.
		/// </summary>
		private readonly BluetoothChipUpdater _updater;
		/// <summary>
		/// Shared attempt limit for WriteToOptistick, LookForOptistickViaSerial, ReadBleChipVersion
		/// and the BLE mode-switch loops; a do-while with --counter &gt; 0 gives exactly ten
		/// attempts.
		/// </summary>
		private const int MaxNumberOfRetriesOnSerial = 10;
		/// <summary>
		/// Compared with the boot ID reply in LookForOptistickViaSerial when the device answers
		/// only as a bootloader; any mismatch raises FileAndDeviceDoNotMatch.
		/// </summary>
		private const int ProcessorId = 5;
		private const int DeviceId = 34;            // Optistick Smart PBL id
		private const int DriveTypeId = 0;
		/// <summary>
		/// Milliseconds to wait between retries in the polling loops and between app data blocks.
		/// </summary>
		private const int LoopSleep = 20;

		/// <summary>
		/// Fixed in the constructor; it decides whether ReadOptistickInformationAsync tries the
		/// enabled-features query and whether UpdateAsync may run at all.
		/// </summary>
		private bool IsSerialConnection { get; }

		/// <summary>
		/// returns the active Bluetooth LE Device name 
		/// </summary>
		public string GetDisplayDeviceName => this.CommsConnection?.Settings.Address.BluetoothInfo?.DisplayDeviceName ?? string.Empty;
		
		/// <summary>
		/// Instantiates Optistick Smart communications
		/// </summary>
		/// <param name="communicationsConnection">connection to use</param>
		public OptistickSmart(CommsConnection communicationsConnection) 
			: base(communicationsConnection)
		{
			// Bluetooth classic and Ethernet are rejected outright; BLE and BLE-dongle links must
			// also report the OptistickSmart device type; serial links pass with no device-type
			// check.
			if (communicationsConnection.Settings.IsBtClassic || communicationsConnection.Settings.IsEthernet)
			{
				throw new ArgumentException("Not Bluetooth LE or serial connection");
			}
			if (communicationsConnection.Settings.IsBle || communicationsConnection.Settings.IsBleDongle)
			{
				if (communicationsConnection.Settings.Address.BluetoothInfo.DeviceType !=
					BluetoothLowEnergyDeviceType.OptistickSmart)
				{
					throw new ArgumentException("Not Optistick Smart connection");
				}
			}
			this.IsSerialConnection = communicationsConnection.Settings.IsSerial;
			this._updater = new BluetoothChipUpdater(communicationsConnection);
		}

		/// <summary>
		/// Tries up to three sources in turn and stops at the first that yields data: the
		/// enabled-features reply (not on serial), then separate bootloader and app version
		/// replies, then the plain F0 version info.
		/// </summary>
		public override async Task<OptistickInformation> ReadOptistickInformationAsync(CancellationToken token)
		{
			// Fields that no reply fills keep their default values, so a caller can get, for
			// example, a zero bootloader version from the F0 path.
			var optistickInfo = new OptistickInformation { OptistickType = OptistickType.OptistickSmart };

			var isAnyInfoReceived = false;

			if (!this.IsSerialConnection)
			{
				// On serial this query is skipped entirely, and reading starts with the
				// bootloader/app fallback.
				var cmdE906 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.ReadEnabledFeatures);

				try
				{
					var optistickResponseE9 = await this.WriteToOptistick<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE906, token).ConfigureAwait(false);
					if (optistickResponseE9.Data is Gen2CmdE906ReadEnabledFeatures readFeatures)
					{
						// This reply carries versions scaled by 100, so a raw 123 becomes 1.23;
						// the fallback replies below are stored unscaled.
						optistickInfo.PrimaryBootLoaderVersion = (decimal)readFeatures.PrimaryBootLoaderFirmwareVersion / 100;
						optistickInfo.PrimaryBootLoaderRevision = readFeatures.PrimaryBootLoaderFirmwareRevision;
						optistickInfo.PrimaryBootLoaderSvn = readFeatures.PrimaryBootLoaderFirmwareSvn;
						optistickInfo.PrimaryBootLoaderChecksum = readFeatures.PrimaryBootLoaderFirmwareChecksum;
						optistickInfo.AppVersion = (decimal)readFeatures.ApplicationFirmwareVersion / 100;
						optistickInfo.AppRevision = readFeatures.ApplicationFirmwareRevision;
						optistickInfo.AppSvn = readFeatures.ApplicationFirmwareSvn;
						optistickInfo.SerialNumber = readFeatures.SerialNumber;
						optistickInfo.IsDriveFirmwareUpdatesSupported = readFeatures.IsDriveFirmwareUpgradeSupported;
						optistickInfo.IsParameterSetEraseSupported = readFeatures.IsParameterSetEraseSupported;
						optistickInfo.IsSecurityEnabled = readFeatures.IsSecurityEnabled;
						// Set only when the reply holds the expected data type; any other payload
						// leaves the fallbacks to run.
						isAnyInfoReceived = true;
					}
				}
				catch (OptibusLengthException) { }
				catch (NoResponseException) { }
			}
			
			
			// Length and no-response errors above are swallowed so this branch can run; any other
			// exception leaves the method.
			if (!isAnyInfoReceived)
			{
				try
				{
					// Both queries share one try block, so if the bootloader query fails the app
					// query is skipped and only the F0 path remains.
					var cmdE903 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.BootLoaderVersionNumbers);
					var optistickResponseE9Bl = await WriteToOptistick<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE903, token).ConfigureAwait(false);
					if (optistickResponseE9Bl.Data is Gen2CmdE903BootLoaderVersionNumbers readData)
					{
						optistickInfo.PrimaryBootLoaderVersion = readData.FirmwareVersion;
						optistickInfo.PrimaryBootLoaderRevision = readData.FirmwareRevision;
						optistickInfo.PrimaryBootLoaderSvn = readData.FirmwareSvn;
						optistickInfo.PrimaryBootLoaderChecksum = readData.FirmwareChecksum;
						isAnyInfoReceived = true;
					}
					
					var cmdE902 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.VersionSvnSerialNumbers);
					var optistickResponseE9App = await WriteToOptistick<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE902, token).ConfigureAwait(false);
					if (optistickResponseE9App.Data is Gen2CmdE902VersionSvnSerialNumbers optData)
					{
						optistickInfo.AppVersion = optData.FirmwareVersion;
						optistickInfo.AppRevision = optData.FirmwareRevision;
						optistickInfo.AppSvn = optData.FirmwareSvn;
						optistickInfo.SerialNumber = optData.SerialNumber;
						// These replies carry no feature flags, so all three are reported as
						// unsupported.
						optistickInfo.IsDriveFirmwareUpdatesSupported = false;
						optistickInfo.IsParameterSetEraseSupported = false;
						optistickInfo.IsSecurityEnabled = false;
						isAnyInfoReceived = true;
					}
				}
				catch (OptibusLengthException) { }
				catch (NoResponseException) { }
			}

			if (!isAnyInfoReceived)
			{
				// Last resort, with no try block: if WriteToOptistick gives up, its exception
				// propagates to the caller. Bootloader fields stay at their defaults here.
				var cmdF0 = OptibusMessageFactory.CmdF0OptistickVersionInfoSend();
				var optistickResponseF0 = await WriteToOptistick<Gen2CmdF0OptistickVersionInfoReceive>(cmdF0, token).ConfigureAwait(false);
				optistickInfo.AppVersion = optistickResponseF0.FirmwareVersion;
				optistickInfo.AppRevision = optistickResponseF0.FirmwareRevision;
				optistickInfo.AppSvn = 0;
				optistickInfo.SerialNumber = optistickResponseF0.SerialNumber;
				isAnyInfoReceived = true;
			}
			if (!isAnyInfoReceived)
			{
				throw new NoResponseException();
			}
			return optistickInfo;
		}

		/// <summary>
		/// Reads group 0 in 35 bulk requests indexed 0 to 34, concatenates every returned value in
		/// order, then drops the first 16. The progress report runs from 0 to 100 percent.
		/// </summary>
		protected override async Task<int[]> ReadGroup0ValuesAsync(OptiDriveType driveType, IProgress<ProgressModel>? progress, CancellationToken token)
		{
			var progressModel = new ProgressModel
			{
				Maximum = 100,
				Minimum = 0
			};
			progress?.Report(progressModel);
			var readValuesList = new List<int>();
			for (var i = 0; i < 35; i++)
			{
				OptibusMessageGen2Send sendCommand;
				switch (driveType)
				{
					case OptiDriveType.E2:
					// E2 and E3 drives share the same read command; any other drive type throws
					// before anything is sent.
					case OptiDriveType.E3: sendCommand = OptibusMessageFactory.CmdE0ReadE3Group0Send(i); break;
					case OptiDriveType.P2: sendCommand = OptibusMessageFactory.CmdE1ReadP2Group0Send(i); break;
					case OptiDriveType.Eco: sendCommand = OptibusMessageFactory.CmdE2ReadEcoGroup0Send(i); break;
					default: throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null);
				}

				// Sent once with no retry; a null result is treated as no response.
				var result = await SendOptibusMessage<OptibusMessageGen2BulkReceive>(sendCommand, token).ConfigureAwait(false);
				if (result == null)
				{
					throw new NoResponseException();
				}
				
				readValuesList.AddRange(result.ParameterValues);
				// Reported after each block using integer division, e.g. block i = 7 gives 7 * 100
				// / 35 = 20; the final 100 is set after the loop.
				progressModel.Current = i * 100 / 35;
				progress?.Report(progressModel);
			}
			progressModel.Current = 100;
			progress?.Report(progressModel);
			// If fewer than 16 values arrive in total, GetRange throws ArgumentException.
			return readValuesList.GetRange(16, readValuesList.Count - 16).ToArray();
		}

		public Task UnlockAsync(CancellationToken token)
		{
			return ChangeLockStatusAsync(true, token);
		}

		public Task LockAsync(CancellationToken token)
		{
			return ChangeLockStatusAsync(false, token);
		}

		/// <summary>
		/// UnlockAsync passes true (action byte 1) and LockAsync passes false (action byte 2); the
		/// command is sent once with no retry.
		/// </summary>
		private Task ChangeLockStatusAsync(bool isUnlocking, CancellationToken token)
		{
			var cmd = new Gen2CmdE905RemoteUnlock
			{
				Action = (byte)(isUnlocking ? 1 : 2)
			};

			var cmdE905 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.RemoteUnlock, cmd);

			return this.SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE905, token);
		}

		public Task ChangePairingCodeAsync(int pairingCode, CancellationToken token)
		{
			// Accepts 0 through 999999 inclusive, i.e. at most six decimal digits.
			if (pairingCode < 0 || pairingCode > 999999)
			{
				throw new ArgumentOutOfRangeException(nameof(pairingCode));
			}

			var message = OptibusMessageFactory.CmdD5SetBluetoothPinCodeSend(255, pairingCode);
			return this.SendOptibusMessage<Gen2CmdD5SetBluetoothPinCodeReceive>(message, token);
		}

		public Task ChangeAdvertisedNameAsync(string newName, CancellationToken token)
		{
			// A null name and an empty name both raise ArgumentNullException.
			if ( string.IsNullOrEmpty(newName))
			{
				throw new ArgumentNullException(nameof(newName));
			}

			var message = OptibusMessageFactory.CmdF8OptistickNameSend(true, newName);
			return this.SendOptibusMessage<Gen2CmdF8OptistickNameReceive>(message, token);
		}

		public async Task RebootAsync(CancellationToken token)
		{
			var message = OptibusMessageFactory.CmdE5OptistickBootloaderControlSend(OptistickSmartBootLoaderAction.Reboot);
			// A NoResponseException is swallowed, so a reboot that sends no reply still completes
			// normally; any other error propagates.
			try
			{
				await this.SendOptibusMessage<Gen2CmdE5OptistickBootloaderControlReceive>(message, token).ConfigureAwait(false);
			}
			catch (NoResponseException) { }
		}

		/// <summary>
		/// The public overload always passes format false; Format passes true for every flag.
		/// </summary>
		private Task EraseDataAsync(bool format, bool eraseE, bool eraseP, bool eraseEco, bool erasePlc, CancellationToken token)
		{
			var command = new Gen2CmdE907EraseOptistickData
			{
				EraseEData = eraseE,
				EraseEcoData = eraseEco,
				ErasePData = eraseP,
				ErasePlcData = erasePlc,
				FormatAllData = format
			};

			var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.EraseOptistickData, command);
			return this.SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(message, token);
		}

		public Task EraseDataAsync(bool eraseE, bool eraseP, bool eraseEco, bool erasePlc, CancellationToken token)
		{
			return EraseDataAsync(false, eraseE, eraseP, eraseEco, erasePlc, token);
		}

		/// <summary>
		/// After the erase reply it waits five seconds; cancelling the token during that wait
		/// throws a TaskCanceledException.
		/// </summary>
		public async Task Format(CancellationToken token)
		{
			await EraseDataAsync(true, true, true, true, true, token).ConfigureAwait(false);
			await Task.Delay(TimeSpan.FromSeconds(5), token).ConfigureAwait(false);
		}

		/// <summary>
		/// Sent once with no retry; returns an empty string when the reply data is not a MAC
		/// address payload.
		/// </summary>
		public async Task<string> ReadMacAddressAsync(CancellationToken token)
		{
			var cmdE904 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.MacAddress);
			var optistickResponseE9 = await SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE904, token).ConfigureAwait(false);
			var mac = string.Empty;

			if (optistickResponseE9.Data is Gen2CmdE904MacAddress macData)
			{
				mac = macData.MacAddress;
			}
			return mac;
		}

		/// <summary>
		/// This setter and the two after it wrap their payload in an E9 sub-command and send it
		/// once, without the WriteToOptistick retries.
		/// </summary>
		internal Task SetSerialNumberAndBrandCodeAsync(ulong serialNumber, int brandCode, CancellationToken token)
		{
			var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.SetSerialNumberAndBrandCode, new Gen2CmdE981SetSerialNumberAndBrandCode
			{
				BrandCode = brandCode,
				SerialNumber = serialNumber
			});
			return SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(message, token);
		}

		internal Task SetDefaultNameAsync(string name, CancellationToken token)
		{
			var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.SetDefaultOptistickName, new Gen2CmdE982SetDefaultOptistickName
			{
				DefaultOptistickName = name
			});
			return SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(message, token);
		}

		internal Task SetSpecialFeaturesAsync(int action, int flags, CancellationToken token)
		{
			var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.SpecialFeatures, new Gen2CmdE983SpecialFeatures
			{
				Action = action,
				Flags = flags
			});
			return SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(message, token);
		}

		/// <summary>
		/// The takeControl flag becomes 1 or 0, each button flag goes through ConvertBoolToByte,
		/// and the three Bluetooth LED bytes pass through unchanged.
		/// </summary>
		internal Task ControlLedsAndButtonsAsync(bool takeControl, bool buttonAction1, bool buttonLed1, bool buttonLedSide1,
		    bool buttonAction2, bool buttonLed2, bool buttonLedSide2, bool buttonAction3, bool buttonLed3, bool buttonLedSide3,
		    byte bluetoothLed1, byte bluetoothLed2, byte bluetoothLed3)
		{
			// The high bit is always set and the low bit carries the value: true gives 0x81 and
			// false gives 0x80.
			static byte ConvertBoolToByte(bool value) => value ? (byte)0b1000_0001 : (byte)0b1000_0000;

			var content = new Gen2CmdE901LedAndButtonControl
			{
				ControlState = takeControl ? 1 : 0,
				Button1Action = ConvertBoolToByte(buttonAction1),
				Button1LedAction = ConvertBoolToByte(buttonLed1),
				Button1LedSide = ConvertBoolToByte(buttonLedSide1),
				Button2Action = ConvertBoolToByte(buttonAction2),
				Button2LedAction = ConvertBoolToByte(buttonLed2),
				Button2LedSide = ConvertBoolToByte(buttonLedSide2),
				Button3Action = ConvertBoolToByte(buttonAction3),
				Button3LedAction = ConvertBoolToByte(buttonLed3),
				Button3LedSide = ConvertBoolToByte(buttonLedSide3),
				BluetoothLed1 = bluetoothLed1,
				BluetoothLed2 = bluetoothLed2,
				BluetoothLed3 = bluetoothLed3
			};
			var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.LedAndButtonControl, content);
			// Uses CancellationToken.None, so callers cannot cancel this send.
			return SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(message, CancellationToken.None);
		}

		/// <summary>
		/// Needs at least one file path, rejects a bootloader file without an app file, and runs
		/// only on serial. Every file is parsed before any flashing, so a bad file aborts before
		/// the device is touched. The stages then run in a fixed order, each adding its message
		/// count to the shared progress.
		/// </summary>
		public async Task UpdateAsync(IProgress<ProgressModel>? progress, string? pblFilePath, string? appfilePath, string? bleChipFilePath, CancellationToken token)
		{
			if (string.IsNullOrEmpty(pblFilePath) && string.IsNullOrEmpty(appfilePath) && string.IsNullOrEmpty(bleChipFilePath))
			{
				// Thrown with no parameter name when all three paths are null or empty.
				throw new ArgumentNullException();
			}

			// An app-only or BLE-only update is allowed; only a bootloader without an app is
			// refused.
			if (!string.IsNullOrEmpty(pblFilePath) && string.IsNullOrEmpty(appfilePath))
			{
				throw new InvalidOperationException("App Must Be Updated If Pbl Is Updated");
			}

			if (!this.IsSerialConnection)
			{
				throw new InvalidOperationException("must be serial connection");
			}

			var serialInfo = await LookForOptistickViaSerial(token).ConfigureAwait(false);
			
			if(!serialInfo.IsPblMode && !string.IsNullOrEmpty(bleChipFilePath))
			{
				// The version returned is discarded; the call acts as a precheck that throws on a
				// corrupt chip, an unsupported command or exhausted retries before any flashing
				// starts.
				await ReadBleChipVersion(token).ConfigureAwait(false);
			}


			var numberOfProgrammingMessages = 0;

			IoFileContents? ioFile = null;
			if (!string.IsNullOrEmpty(pblFilePath))
			{
				ioFile = FileHelper.VerifyGen2IoFileAndGetContents(pblFilePath);
				numberOfProgrammingMessages += ioFile.ProgrammingMessages.Length;
			}

			FLASH? optistickAppUpdateFile = null;
			List<Gen2CmdE7DataCommandSend>? programmingMessages = null;
			if (!string.IsNullOrEmpty(appfilePath))
			{
				optistickAppUpdateFile = FileHelper.OpenOts1Xml<FLASH>(appfilePath);
				programmingMessages = CreateAppFirmwareOptibusMessages(optistickAppUpdateFile);
				numberOfProgrammingMessages += programmingMessages.Count;
			}

			byte[][]? bleChipMessageBytesList = null;
			BleChipUpdateFile? bleChipFirmwareFile = null;
			if (!string.IsNullOrEmpty(bleChipFilePath))
			{
				bleChipFirmwareFile = FileHelper.OpenOts1Xml<BleChipUpdateFile>(bleChipFilePath);
				bleChipMessageBytesList = _updater.CreateMessageBytesFromFileContents(bleChipFirmwareFile);
				// The progress Maximum is the sum of bootloader IO lines, app data blocks and BLE
				// chip messages, e.g. 120 + 40 + 300 = 460; each stage increments Current once per
				// message sent.
				numberOfProgrammingMessages += bleChipMessageBytesList.Length;
			}
			
			var progressModel = new ProgressModel
			{
				Minimum = 0,
				Current = 0,
				Maximum = numberOfProgrammingMessages
			};

			progress?.Report(progressModel);

			var updateAttempted = false;

			if (ioFile != null)
			{
				await UpdateBootLoader(ioFile, serialInfo.IsPblMode, progress, progressModel, token).ConfigureAwait(false);
				updateAttempted = true;
			}
			if (optistickAppUpdateFile != null)
			{
				if (updateAttempted)
				{
					// A blocking 2.5 second pause, taken only when a bootloader update ran before
					// the app update.
					Thread.Sleep(2500);
				}
				// programmingMessages is always set together with optistickAppUpdateFile, so it is
				// non-null here.
				await UpdateApp(optistickAppUpdateFile, programmingMessages, progress, progressModel, token).ConfigureAwait(false);
			}

			if(bleChipFirmwareFile != null && bleChipMessageBytesList != null)
			{
				await UpdateBleChipFirmware(progress, bleChipMessageBytesList, _updater, bleChipFirmwareFile, progressModel, token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Polls the BLE chip status up to ten times, 20 ms apart. Success, Ok and UpdateComplete
		/// return the version, Corrupt throws, and any other status or payload leads to another
		/// poll. Gen2 errors never retry: "not supported" becomes NotSupportedException and others
		/// are rethrown.
		/// </summary>
		private async Task<Version> ReadBleChipVersion(CancellationToken token)
		{
			var counter = MaxNumberOfRetriesOnSerial;

			do
			{
				var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.BleChipStatus);

				try
				{
					var optistickResponseF0 = await WriteToOptistick<Gen2CmdE9OptistickSpecialCommandReceive>(message, token).ConfigureAwait(false);
					if (optistickResponseF0.Data is Gen2CmdE909BleChipStatus data)
					{
						switch (data.BleChipStatus)
						{
							case BluetoothLowEnergyChipStatus.Success:
							case BluetoothLowEnergyChipStatus.Ok:
							case BluetoothLowEnergyChipStatus.UpdateComplete:
								return data.BleChipVersion;
							case BluetoothLowEnergyChipStatus.Corrupt:
								throw new ProgrammingException(ProgrammingStatus.BleChipFirmwareDoesNotMatchHardware);
						}
					}
				}
				catch (Gen2ErrorException ex)
				{
					if(ex.Error == OptibusGen2ErrorCode.CommandIsNotSupported)
					{
						throw new NotSupportedException();
					}
					else
					{
						throw;
					}
				}
				

				Thread.Sleep(LoopSleep);
				counter--;
			}
			while (counter > 0);
			// Reached only after ten polls without a usable status.
			throw new ProgrammingException(ProgrammingStatus.CannotReadCurrentBleChipFirmwareVersion);
		}

		/// <summary>
		/// Switches the device to app-update mode and sends the BLE enter tag until it is echoed
		/// exactly. It then writes every chip message, sends the exit tag, reboots and sends the
		/// exit tag again. Finally it checks the chip ID and version against the file, but only
		/// when the final status is Ok or Success.
		/// </summary>
		private async Task UpdateBleChipFirmware(IProgress<ProgressModel>? progress, byte[][] messageBytesList, BluetoothChipUpdater updater, BleChipUpdateFile bleChipFirmwareFile, ProgressModel model, CancellationToken token)
		{
			await SetOptistickToAppUpdate(token).ConfigureAwait(false);

			var counter = MaxNumberOfRetriesOnSerial;
			var isInUpdateMode = false;

			do
			{
				// Sent with SendOptibusMessage directly, so any exception ends the update instead
				// of being retried; the 11 equals the tag's character count without the trailing
				// carriage return.
				var resp = await this.SendOptibusMessage<BleChipReceive>(new BleChipSend(Encoding.ASCII.GetBytes("<BLE_S1BLE>\r"), 11), token).ConfigureAwait(false);
				// Requires an exact match here, while the exit loops below accept any reply that
				// merely contains the tag.
				if (Encoding.ASCII.GetString(resp.MessageBytes.ToArray()) == "<BLE_S1BLE>")
				{
					isInUpdateMode = true;
					break;
				}

				Thread.Sleep(LoopSleep);
			}
			while (--counter > 0);

			if (!isInUpdateMode)
			{
				throw new ProgrammingException(ProgrammingStatus.CannotSetToProgrammingMode);
			}

			foreach (var message in messageBytesList)
			{
				// Messages go out in file order; one false result aborts with NoResponseException,
				// leaving the remaining messages unsent.
				var response = await updater.WriteBleUpdateToBleChip(message, true, token).ConfigureAwait(false);
				if (!response)
				{
					throw new NoResponseException();
				}

				model.Current++;
				progress?.Report(model);
			}

			Thread.Sleep(2000);
			counter = MaxNumberOfRetriesOnSerial;
			do
			{
				var resp = await this.SendOptibusMessage<BleChipReceive>(new BleChipSend(Encoding.ASCII.GetBytes("<BLE_S0BLE>\r"), 11), token).ConfigureAwait(false);
				// This loop ends on an echo or after ten tries; if no echo ever arrives, the
				// method carries on without error.
				if(Encoding.ASCII.GetString(resp.MessageBytes.ToArray()).Contains("<BLE_S0BLE>"))
				{
					break;
				}
				Thread.Sleep(LoopSleep);
			}
			while (--counter > 0);

			Thread.Sleep(4000);

			// RebootAsync ignores a missing reply, so the exit-tag loop below runs against the
			// restarted device.
			await RebootAsync(token).ConfigureAwait(false);

			counter = MaxNumberOfRetriesOnSerial;
			do
			{
				var resp = await this.SendOptibusMessage<BleChipReceive>(new BleChipSend(Encoding.ASCII.GetBytes("<BLE_S0BLE>\r"), 11), token).ConfigureAwait(false);
				if (Encoding.ASCII.GetString(resp.MessageBytes.ToArray()).Contains("<BLE_S0BLE>"))
				{
					break;
				}
				Thread.Sleep(LoopSleep);
			}
			while (--counter > 0);

			Thread.Sleep(3000);

			var cmdE909 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.BleChipStatus);
			var result = await WriteToOptistick<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE909, token).ConfigureAwait(false);
			// With any other status, or a payload that is not a chip status, no check is made and
			// the method returns normally.
			if (result.Data is Gen2CmdE909BleChipStatus status &&
				(status.BleChipStatus == BluetoothLowEnergyChipStatus.Ok || status.BleChipStatus == BluetoothLowEnergyChipStatus.Success))
			{
				// A substring test: the chip ID reported by the device only has to contain the
				// file's chipId.
				if (!status.BleChipId.Contains(bleChipFirmwareFile.chipId))
				{
					throw new ProgrammingException(ProgrammingStatus.BleChipFirmwareDoesNotMatchHardware);
				}

				// Throws if the file's version string is malformed. Version comparison is exact on
				// every component, so "1.2" and "1.2.0" count as different.
				var expectedVersion = new Version(bleChipFirmwareFile.version);

				if (status.BleChipVersion.CompareTo(expectedVersion) != 0)
				{
					throw new ProgrammingException(ProgrammingStatus.CannotReadCurrentBleChipFirmwareVersion);
				}
			}
		}

		/// <summary>
		/// The first F0 query must succeed or the whole step fails. Any exception from the
		/// swap-mode command is swallowed, so a missing reply does not stop the switch. After a
		/// blocking five second wait, F0 is queried again and must succeed.
		/// </summary>
		private async Task SetOptistickToAppUpdate(CancellationToken token)
		{
			var cmdF0 = OptibusMessageFactory.CmdF0OptistickVersionInfoSend();
			await WriteToOptistick<Gen2CmdF0OptistickVersionInfoReceive>(cmdF0, token, false).ConfigureAwait(false);

			var cmd021 = OptibusMessageFactory.CmdE5OptistickBootloaderControlSend(OptistickSmartBootLoaderAction.SwapMode);
			try
			{
				await WriteToOptistick<Gen2CmdE5OptistickBootloaderControlReceive>(cmd021, token, false).ConfigureAwait(false);
			}
			catch { }

			Thread.Sleep(5000);
			await WriteToOptistick<Gen2CmdF0OptistickVersionInfoReceive>(cmdF0, token, true).ConfigureAwait(false);
		}

		/// <summary>
		/// Puts the device in app-update mode, sends the bootloader config, then every data block
		/// with a 20 ms pause, then the commit. Any error reply raises NoResponseException.
		/// </summary>
		private async Task UpdateApp(FLASH optistickAppUpdateFile, List<Gen2CmdE7DataCommandSend> programmingMessages, IProgress<ProgressModel>? progress, ProgressModel model, CancellationToken token)
		{
			await SetOptistickToAppUpdate(token).ConfigureAwait(false);

			// bootloader config

			var size = Convert.ToInt32(optistickAppUpdateFile.Size, 16);
			var sig1 = ToByteArray(optistickAppUpdateFile.Sig1);
			var sig2 = ToByteArray(optistickAppUpdateFile.Sig2);
			// The size string was parsed as hexadecimal, e.g. "1F400" gives 128000; both
			// signatures are hex strings turned into bytes by ToByteArray.
			var blConfigMessage = OptibusMessageFactory.CmdE6BootLoaderConfigSend(size, sig1, sig2);
			var blConfigResponse = await WriteToOptistick<Gen2CmdE6BootLoaderConfigReceive>(blConfigMessage, token, true).ConfigureAwait(false);
			if (blConfigResponse.IsError)
			{
				throw new NoResponseException();
			}

			// flash
			foreach (var cmd in programmingMessages)
			{
				var response = await WriteToOptistick<Gen2CmdE7DataCommandReceive>(cmd, token, true).ConfigureAwait(false);
				// Progress advances before the error check, so a rejected block is still counted.
				model.Current++;
				progress?.Report(model);
				if (response.IsError)
				{
					throw new NoResponseException();
				}

				Thread.Sleep(LoopSleep);
			}
			// Commit
			var cmdCommit = OptibusMessageFactory.CmdE8CommitSend();
			var commitResult = await WriteToOptistick<Gen2CmdE8CommitReceive>(cmdCommit, token, true).ConfigureAwait(false);
			if (commitResult.IsError)
			{
				throw new NoResponseException();
			}
			// Sent after a successful commit; its reply is awaited, but its contents are not
			// checked.
			await this.SendOptibusMessage<BleChipReceive>(new BleChipSend(Encoding.ASCII.GetBytes("[[[DISCONNECT]]]\r"), 14), token).ConfigureAwait(false);
			
		}

		/// <summary>
		/// Base64-decodes the image and cuts it into blocks of up to 256 bytes, numbered from 0.
		/// For example, 600 bytes give blocks of 256, 256 and 88 numbered 0, 1 and 2. An exact
		/// multiple such as 512 gives two full blocks, and an empty image gives no messages.
		/// </summary>
		private List<Gen2CmdE7DataCommandSend> CreateAppFirmwareOptibusMessages(FLASH optistickAppUpdateFile)
		{
			var programmingMessages = new List<Gen2CmdE7DataCommandSend>();

			ushort blockNumber = 0;
			ushort blockSize;
			var messageValue = Convert.FromBase64String(optistickAppUpdateFile.Value);
			for (var i = 0; i < messageValue.Length; i += blockSize)
			{
				blockSize = 256;
				if (i + blockSize >= messageValue.Length)
				{
					blockSize = (ushort)(messageValue.Length - i);
				}

				var temp = new byte[blockSize];
				Buffer.BlockCopy(messageValue, i, temp, 0, blockSize);
				programmingMessages.Add(
					OptibusMessageFactory.CmdE7DataCommandSend(blockNumber, blockSize, temp));
				blockNumber++;
			}

			return programmingMessages;
		}

		/// <summary>
		/// Reads two hex characters per byte, e.g. "0AFF" gives {0x0A, 0xFF}. An odd-length string
		/// makes the last Substring throw ArgumentOutOfRangeException, and non-hex characters throw
		/// FormatException.
		/// </summary>
		private byte[] ToByteArray(string hexString)
		{
			var numberChars = hexString.Length;
			var bytes = new byte[numberChars / 2];
			for (var i = 0; i < numberChars; i += 2)
			{
				bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
			}

			return bytes;
		}

		/// <summary>
		/// The device's boot ID must match the file's DeviceId and ProcessorType before any IO line
		/// is sent. In bootloader mode the ID is read once. Otherwise up to ten rounds each request
		/// the secure bootloader and read the ID. Each IO line's reply must equal its expected
		/// response.
		/// </summary>
		private async Task UpdateBootLoader(IoFileContents pblFile, 
			bool isInPbl, 
			IProgress<ProgressModel> progress,
			ProgressModel model,
			CancellationToken token)
		{
			// read prog id
			var proIdMessage = OptibusMessageFactory.Gen2ProgBootIdIo();

			if (isInPbl) // we have made it into prog mode
			{
				try
				{
					var bootId = await this.WriteToOptistick<Gen2BootIdRecordIoReceive>(proIdMessage, token).ConfigureAwait(false);
					if (pblFile.DeviceId == bootId.DeviceId)
					{
						if (pblFile.ProcessorType != bootId.ProcessorInfo)
						{
							throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
						}
					}
					else
					{
						throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
					}
				}
				catch (NoResponseException ex)
				{
					// A silent device is reported as CannotFindDevice, and the original exception
					// is kept as the inner exception.
					throw new ProgrammingException(ProgrammingStatus.CannotFindDevice, "Failed to get PBL info", ex);
				}
			}
			else
			{
				// assume bootloader and ask to go to PBL mode 
				var counter = MaxNumberOfRetriesOnSerial;
				var setToBootLoaderCmd = OptibusMessageFactory.CmdE5OptistickBootloaderControlSend(OptistickSmartBootLoaderAction.EnterSecureBootLoader);
				do
				{
					// Errors from the mode request are ignored; only the boot ID reply decides
					// whether the switch worked.
					try { await this.WriteToOptistick<Gen2CmdE5OptistickBootloaderControlReceive>(setToBootLoaderCmd, token, false).ConfigureAwait(false); } catch {}
				
					try
					{
						var bootId = await this.WriteToOptistick<Gen2BootIdRecordIoReceive>(proIdMessage, token).ConfigureAwait(false);
						// Set before the ID checks, so a mismatch still leaves the loop, through
						// the rethrown ProgrammingException.
						isInPbl = true;
						if (pblFile.DeviceId == bootId.DeviceId)
						{
							if (pblFile.ProcessorType != bootId.ProcessorInfo)
							{
								throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
							}
						}
						else
						{
							throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
						}
					}
					catch (ProgrammingException)
					{
						// A file/device mismatch ends the update at once, while any other failure
						// leads to another round.
						throw;
					}
					catch
					{
						// have failed to evoke a response via this method, try again
					}
				} while ((--counter > 0 && !isInPbl));
			}

			if (!isInPbl)
			{
				throw new ProgrammingException(ProgrammingStatus.CannotSetToProgrammingMode);
			}

			foreach (var message in pblFile.ProgrammingMessages)
			{
				// A line that cannot be turned into a message stops the update before it is sent.
				var progCmd = OptibusMessageFactory.GetIoProgrammingMessageFromString(message);
				if (progCmd == null)
				{
					throw new ProgrammingException(ProgrammingStatus.FirmwareWasNotUpdated);
				}

				var result = await WriteToOptistick<Gen2IoFileMessagesReceive>(progCmd, token).ConfigureAwait(false);
				model.Current++;
				progress?.Report(model);
				// The as-cast yields null for other message types, so the check then passes only
				// if Response is also null.
				if (result.Response != (progCmd as Gen2IoFileGen2IoMessagesSend)?.ExpectedResponse)
				{
					throw new NoResponseException();
				}
			}
		}
		
		/// <summary>
		/// Tries the normal information read up to ten times, 20 ms apart; on success IsPblMode
		/// keeps its default. Otherwise it asks for a bootloader ID, checks it against the three
		/// constants, and builds information holding only the bootloader version and revision, with
		/// IsPblMode set.
		/// </summary>
		internal async Task<OptistickSerialInfo> LookForOptistickViaSerial(CancellationToken token)
		{
			var serialInfo = new OptistickSerialInfo();

			var counter = MaxNumberOfRetriesOnSerial;
			
			do
			{
				try
				{
					serialInfo.Info = await this.ReadOptistickInformationAsync(token).ConfigureAwait(false);
					break;
				}
				catch
				{
					// Any exception leads to another attempt; this delay takes no token, so
					// cancellation does not cut the pause short.
					await Task.Delay(LoopSleep).ConfigureAwait(false);
				}
			}
			while (--counter > 0);

			if(serialInfo.Info != null)
			{
				return serialInfo;
			}
			
			// in pbl?
			var proIdMessage = OptibusMessageFactory.Gen2ProgBootIdIo();
			// Uses WriteToOptistick, so an error here propagates to UpdateAsync unchanged.
			var resp = await WriteToOptistick<Gen2BootIdRecordIoReceive>(
						proIdMessage, token).ConfigureAwait(false);
					
			if (resp.ProcessorInfo != ProcessorId)
			{
				throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
			}
			if (resp.DriveType != DriveTypeId)
			{
				throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
			}
			if (resp.DeviceId != DeviceId)
			{
				throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
			}
			serialInfo.Info = new OptistickInformation
			{
				SerialNumber = 0,
				AppVersion = 0,
				AppRevision = 0,
				AppSvn = 0,
				IsDriveFirmwareUpdatesSupported = false,
				IsParameterSetEraseSupported = false,
				IsSecurityEnabled = false,
				PrimaryBootLoaderChecksum = 0,
				PrimaryBootLoaderRevision = resp.SoftwareRevision,
				PrimaryBootLoaderSvn = 0,
				PrimaryBootLoaderVersion = resp.SoftwareVersion,
				OptistickType = OptistickType.OptistickSmart
			};
			serialInfo.IsPblMode = true;
			return serialInfo;
		}
		
		/// <summary>
		/// Sends up to ten times, retrying only on UnExpectedCommsException with a cancellable 120
		/// ms pause. Lost-connection, no-response and all other exceptions propagate from the first
		/// failure. Ten unexpected-comms failures in a row end in NoResponseException.
		/// </summary>
		private async Task<T> WriteToOptistick<T>(OptibusMessageAscii message, CancellationToken token, bool isResponseExpected = true)
			where T : IOptibusMessageReceive
		{
			T result;
			var counter = MaxNumberOfRetriesOnSerial;
			do
			{
				try
				{
					result = await this.SendOptibusMessage<T>(message, token).ConfigureAwait(false);
					return result;
				}
				catch (UnExpectedCommsException)
				{
					await Task.Delay(120, token).ConfigureAwait(false);
				}
				catch (LostConnectionException)
				{
					throw;
				}
				catch (NoResponseException) when (!isResponseExpected)
				{
					throw;
				}

				counter--;
			}
			while (counter > 0);
			throw new NoResponseException("Optistick smart retry counter exceeded");
		}

		/// <summary>
		/// Sends a version query and discards its reply. The result comes from
		/// CommsConnection.OptistickStatus, or IsLocked when there is no connection.
		/// </summary>
		public async Task<OptistickSmartStatus> GetOptistickSmartStatus(CancellationToken token)
		{
			var cmdE9 = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.VersionSvnSerialNumbers);
			await SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(cmdE9, token).ConfigureAwait(false);
			return CommsConnection != null ? CommsConnection.OptistickStatus : OptistickSmartStatus.IsLocked;
		}

	}
}
