/*
 * Implements the request logic shared by a family of drives reached over an ASCII message bus.
 * Each public operation checks the drive address, builds a request with the shared message
 * factory, sends it through SendOptibusMessage and maps the typed reply into a result object.
 * Subclasses supply the drive-specific layout through abstract index properties and
 * GetIndexValuesForParameterAccess. Where message codes differ, the base class branches on the
 * concrete subtype (E2, E3 or P2). Bulk parameter sets travel as numbered 8-word blocks, with
 * visibility packed as bit flags and a complemented 16-bit checksum in the last word. Progress
 * goes through one ProgressModel per operation, and its IsFinished flag is set in a finally block
 * so callers see completion even after a failure or a cancellation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.Communications.PLC;
using BelsaBex.Communications.Scope;
using BelsaBex.Communications.Utils;
using System.Collections.Generic;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.DataContainers.DisplayData;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Drives.Generation2 {
	/// <summary>
	/// Base class for the drive types; the subtype checks in this class decide which of them may
	/// use the bulk, name, PLC and programming paths.
	/// </summary>
	internal abstract class Gen2DriveMaster : OptibusDevice, IAsciiDriveMaster {
		public Gen2FileHelper FileHelper { get; }
		public Gen2DriveMaster(CommsConnection connection) : base(connection) {
			FileHelper = new Gen2FileHelper(Gen2RsaKeys.Ots1RsaKeys);
		}

		/// <summary>
		/// One factory instance is shared by every request built here and by subclasses, because it
		/// is private protected.
		/// </summary>
		private protected readonly OptibusMessageGen2Factory ObusGen2Factory = new OptibusMessageGen2Factory();
		/// <summary>
		/// Used both as the longest drive name accepted for a bulk write and as the number of
		/// group-zero read requests in ReadReadOnlyParameters.
		/// </summary>
		private const int DriveNameMaxLength = 32;

		public abstract Task<IdlParameterObject> Traverse(int driveAddress, IdlParameterObject currentParameter, TraverseOperation operation, CancellationToken token);
		private protected abstract void GetIndexValuesForParameterAccess(int groupNumber, int parameterNumber, int subParameterNumber, out int index1, out int index2, out int index3);
		/// <summary>
		/// These layout values index the flat array formed by joining all bulk-transfer blocks in
		/// order: where the visibility bit words, the 16 drive-name words and the group-zero
		/// visibility words sit. ParameterValueLength is the number of real parameters, and
		/// ParameterValueArrayLength is the full array size, which must be a multiple of 8 for
		/// PartitionBulkValuesReadyForSending.
		/// </summary>
		private protected abstract int ParameterVisibilityStartIndex { get; }
		private protected abstract int DriveNameStartIndex { get; }
		private protected abstract int ParameterSetOptibusStartIndex { get; }
		private protected abstract int ParameterSetOptibusEndIndex { get; }
		private protected abstract int BulkTransferOffsetForVisibility { get; }
		private protected abstract int ParameterValueLength { get; }
		private protected abstract int ParameterValueArrayLength { get; }
		private protected abstract int BulkTransferOffsetForGroup0Visibility { get; }
		private protected abstract int Group0VisibilityCount { get; }
		public abstract Task WriteParameterList(int driveAddress, ParameterListWriteValue[] valuesToWrite, IProgress<ProgressModel> progress, CancellationToken token);
		public abstract Task ClearUserDefaults(int driveAddress, CancellationToken token);
		public abstract Task SaveUserDefaults(int driveAddress, CancellationToken token);
		public abstract Task FactoryDefault(int driveAddress, CancellationToken token);
		public abstract Task WriteDriveName(int driveAddress, string driveName, CancellationToken token);
		public abstract Task<DriveStatusData> ReadStatus(int driveAddress, CancellationToken token);
		public abstract Task<DriveDisplayData> DriveDisplayDataValues(int driveAddress, CancellationToken token);
		public abstract Task<DriveInformation> ReadDriveInformation(int driveAddress, Gen2DriveTypeInfo driveInfo, CancellationToken token);
		public abstract Task ErasePlcProgram(int driveAddress, CancellationToken token);
		public abstract Task WritePlcProgramToDrive(int driveAddress, Gen2PlcDataFile file, IProgress<ProgressModel> progress, CancellationToken token);
		public abstract Task<byte[]> ReadPlcProgramFromDrive(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token);
		public abstract Task<Gen2PlcParameterInfo> ReadPlcUserParameterValues(int driveAddress, CancellationToken token);
		protected internal abstract bool IsInhibitStatusSupported(int driveCode);
		protected internal abstract bool IsHardwareIdSupported(int driveCode);

		/// <summary>
		/// Accepts 0 to 63, plus the two extra values 71 and 85; anything else throws
		/// ArgumentException. For example, 64 throws and 71 passes, even though the message for
		/// out-of-range values only mentions 63.
		/// </summary>
		protected static void AddressInRangeTest(int address) {
			if(address < 0) {
				throw new System.ArgumentException("Address cannot be less than 0");
			}

			if(address > 63 && address != 71 && address != 85) {
				throw new System.ArgumentException("Address cannot be greater than 63");
			}
		}
		/// <summary>
		/// Reads group 0 at an index that depends on the drive id code, then formats the reply
		/// fields as a decimal string.
		/// </summary>
		public async Task<string> ReadSerialNumber(int driveAddress, int driveIdCode, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			// SerialNumberIndex chooses the parameter number; the sub-parameter is always 0 here.
			var x = await ReadSingleParameter(driveAddress, 0, SerialNumberIndex(driveIdCode), 0, token).ConfigureAwait(false);
			return ConvertParameterReadValueToSerialNumber(x);
		}
		public Task Ping(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var cmd = ObusGen2Factory.Ping(driveAddress);
			return SendOptibusMessage<IOptibusMessageReceive>(cmd, token);
		}
		public Task Wink(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			// The display-message command is sent with a value of 0; only the matching reply type
			// is awaited.
			var cmd = ObusGen2Factory.Cmd0BDriveMessageDisplaySend(driveAddress, 0);
			return SendOptibusMessage<Gen2Cmd0BDriveMessageDisplayReceive>(cmd, token);
		}
		/// <summary>
		/// The handshake reply carries the id code; both the raw code and the drive type decoded
		/// from it are returned.
		/// </summary>
		internal async Task<Gen2DriveTypeInfo> ReadOptidriveType(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var cmd = ObusGen2Factory.Cmd00HandshakeSend(driveAddress);
			var response = await SendOptibusMessage<Gen2Cmd00HandshakeReceive>(cmd, token).ConfigureAwait(false);
			return new Gen2DriveTypeInfo {
				DriveType = GetDriveTypeFromDriveCode(response.DriveType),
				IdCode = response.DriveType
			};
		}

		/// <summary>
		/// Exact id codes that override the bit-mask rule in SerialNumberIndex, because the
		/// dictionary is checked first.
		/// </summary>
		private readonly Dictionary<int, int> _serialNumberDictionary = new Dictionary<int, int>{ { 0x2008, 27 }, { 0x2208, 27 }, { 0xC02, 27 }, { 0x0202,19 } };

		protected int SerialNumberIndex(int driveIdCode) {
			if(_serialNumberDictionary.TryGetValue(driveIdCode, out int index)) {
				return index;
			}

			// Only the top nibble of the id code is compared here. Example: 0x0203 is not in the
			// dictionary, its top nibble is 0 and its low nibble 3 is at least 2, giving 30;
			// 0x0201 gives 19; 0x0202 gives 19 from the dictionary; 0x1234 falls through to 30.
			switch (driveIdCode & 0xF000) {
				case 0x0000: //E2 drives
					return (driveIdCode & 0x0F) >= 2 ? /*E2S drives*/ 30 : /*E2 drives*/ 19;
				case 0x1000: //E3 drives
				case 0x2000: //compact 2 drives
				default:
					return 30;
			}
		}
		/// <summary>
		/// Probes a drive that is already in programming mode. It tries the IO boot record first
		/// and reports Prog1. Only a NoResponseException falls through to the power-stage record,
		/// which reports Prog2. Fields that the chosen record does not carry are filled with zero
		/// or an empty name.
		/// </summary>
		public async Task<DriveInformation> CheckForDriveInProgrammingMode(CancellationToken token) {
			try {
				var response = await ReadIoRecord(token).ConfigureAwait(false);
				return new DriveInformation {
					IdCode = response.DriveType,
					DriveType = GetDriveTypeFromDriveCode(response.DriveType),
					Mode = DriveMode.Prog1,
					SerialNumber = $"{response.SerialNumber}",
					DriveName = string.Empty,
					DefaultParameterIndex = 0,
					IoFirmwareVersion = response.SoftwareVersion,
					PowerRating = 0,
					PowerUnit = PowerUnit.Kw,
					RatingCode = 0,
					IoChecksum = 0,
					PsChecksum = 0,
					PsFirmwareVersion = 0
				};
			}
			catch(NoResponseException) {
				//drive didnt respond to IO record send, try power
			}
			// Extra information is not requested; PowerRating, DriveRatingInfo and FirmwareVersion
			// come from the basic power record.
			var powerresponse = await ReadPowerRecord(false, token).ConfigureAwait(false);
			return new DriveInformation {
				IdCode = powerresponse.DriveType,
				DriveType = GetDriveTypeFromDriveCode(powerresponse.DriveType),
				Mode = DriveMode.Prog2,
				SerialNumber = $"{powerresponse.SerialNumber}",
				DriveName = string.Empty,
				IoChecksum = 0,
				IoFirmwareVersion = 0,
				PowerRating = powerresponse.PowerRating,
				RatingCode = powerresponse.DriveRatingInfo,
				PsFirmwareVersion = powerresponse.FirmwareVersion,
				PsChecksum = 0,
				DefaultParameterIndex = 0,
				PowerUnit = PowerUnit.Kw
			};
		}
		/// <summary>
		/// Reads the IO boot id record of a drive in programming mode
		/// </summary>
		/// <exception cref="NoResponseException">Drive has not sent back a response</exception>
		internal Task<Gen2BootIdRecordIoReceive> ReadIoRecord(CancellationToken token) {
			// No drive address is given, so this request does not go through AddressInRangeTest.
			var cmd = ObusGen2Factory.Gen2ProgBootIdIo();
			return SendOptibusMessage<Gen2BootIdRecordIoReceive>(cmd, token);
		}
		/// <summary>
		/// Returns the power stage id and version, and drive size information in boot mode
		/// </summary>
		internal Task<Gen2BootIdRecordPowerReceive> ReadPowerRecord(bool requestExtraInformation, CancellationToken token) {
			var cmd = ObusGen2Factory.Gen2ProgBootIdPower(requestExtraInformation);
			return SendOptibusMessage<Gen2BootIdRecordPowerReceive>(cmd, token);
		}
		/// <summary>
		/// Sends the memory erase control message with no drive address and returns once its reply
		/// arrives.
		/// </summary>
		internal Task SaveCurrentParameterSettings(CancellationToken token) {
			var cmd = ObusGen2Factory.Gen2MemoryEraseControl();
			return SendOptibusMessage<Gen2MemoryEraseControlSendReceive>(cmd, token);
		}

		/// <summary>
		/// Values of bits 4 to 7 of a 0x1xxx id code that mark the eco variant in
		/// GetDriveTypeFromDriveCode.
		/// </summary>
		private static readonly HashSet<int> EcoDriveCodes = new HashSet<int>{ 0x10, 0x40, 0x50, 0x70, 0xB0, 0xD0, 0xE0, 0xF0};
		internal static OptiDriveType GetDriveTypeFromDriveCode(int driveIdCode) {
			// The range is decided by the code's magnitude. Examples: 0x0203 is below 0x1000 with
			// low nibble 3, so it maps to type 3; 0x1050 masks to 0x50, which is in the set, so it
			// maps to 5; 0x1020 maps to 4; 0x2100 maps to E3; any code of 0x3000 or above is
			// Unknown.
			return driveIdCode < 0x1000 ? /*0XXX*/ (OptiDriveType)((driveIdCode & 0x0F) < 2 ? /*E22*/2 : /*E23*/3) :
					driveIdCode < 0x2000 ? /*1XXX*/ (OptiDriveType)(EcoDriveCodes.Contains(driveIdCode & 0xF0) ? /*eco drives*/5 : /*E33*/4) :
					driveIdCode < 0x3000 ? /*2XXX*/	OptiDriveType.E3/*compact 2*/ :
												OptiDriveType.Unknown;

		}
		/// <summary>
		/// A null input gives an empty string. Otherwise four decimal fields are joined:
		/// CurrentValue unpadded, Max padded to 4 digits, Min to 2, and (Boundary &lt;&lt; 8) +
		/// DisplaySymbol to 3. Example: 12, 345, 6, 0 and 7 give "12" + "0345" + "06" + "007" =
		/// "12034506007".
		/// </summary>
		protected string ConvertParameterReadValueToSerialNumber(ReadSingleParameterValues parameterValues) {
			if(parameterValues == null) {
				return string.Empty;
			}
			var serialNumber = $"{parameterValues.CurrentValue:D}{parameterValues.Max:D04}{parameterValues.Min:D02}{((parameterValues.Boundary << 8) + parameterValues.DisplaySymbol):D3}";
			return serialNumber;
		}

		/// <summary>
		/// All three numbers must be non-negative. The subclass maps group, parameter and
		/// sub-parameter to the three protocol indexes before the read message is built.
		/// </summary>
		public async Task<ReadSingleParameterValues> ReadSingleParameter(int driveAddress, int groupNumber, int parameterNumber, int subParameterNumber, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(groupNumber < 0) {
				throw new System.ArgumentException("Group num cannot be less than 0");
			}
			if(parameterNumber < 0) {
				throw new System.ArgumentException("Parameter num cannot be less than 0");
			}
			if(subParameterNumber < 0) {
				throw new System.ArgumentException("sub parameter num cannot be less than 0");
			}

			GetIndexValuesForParameterAccess(groupNumber, parameterNumber, subParameterNumber, out int index1, out int index2, out int index3);

			var cmd = ObusGen2Factory.Cmd07ReadParameterValueSend(driveAddress, index1, index2, index3);
			var response = await SendOptibusMessage<Gen2Cmd07ReadParameterValueReceive>(cmd, token).ConfigureAwait(false);
			// SignFlag is derived rather than read: it is true when the reported minimum is above
			// the maximum. Unit repeats DisplaySymbol.
			return new ReadSingleParameterValues {
				Id = new IdlParameterObject(groupNumber, parameterNumber, subParameterNumber),
				CurrentValue = response.CurrentValue,
				Max = response.MaxValue,
				Min = response.MinValue,
				Boundary = response.Boundary,
				Decimal = response.DecimalPlaces,
				DisplaySymbol = response.DisplaySymbol,
				SignFlag = response.MinValue > response.MaxValue,
				Unit = response.DisplaySymbol
			};
		}

		/// <summary>
		/// Uses the same validation and index mapping as ReadSingleParameter. The value is sent as
		/// given, and the task only waits for the write reply type.
		/// </summary>
		public Task WriteSingleParameter(int driveAddress, int groupNumber, int parameterNumber, int subParameterNumber, int valueToWrite, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(groupNumber < 0) {
				throw new System.ArgumentException("Group num cannot be less than 0");
			}
			if(parameterNumber < 0) {
				throw new System.ArgumentException("Parameter num cannot be less than 0");
			}
			if(subParameterNumber < 0) {
				throw new System.ArgumentException("sub parameter num cannot be less than 0");
			}

			GetIndexValuesForParameterAccess(groupNumber, parameterNumber, subParameterNumber, out int index1, out int index2, out int index3);

			var cmd = ObusGen2Factory.Cmd08WriteParameterValueSend(driveAddress, index1, index2, index3, valueToWrite);

			return SendOptibusMessage<Gen2Cmd08WriteParameterValueReceive>(cmd, token);
		}
		
		/// <summary>
		/// Reads the live parameter set; ReadUserDefaults is the same read with the block numbers
		/// shifted by 100.
		/// </summary>
		public Task<Gen2BulkParameterSet> ReadParameterSet(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return ReadBulkParameterSet(driveAddress, ParameterSetType.ParameterSet, progress, token);
		}
		public Task<Gen2BulkParameterSet> ReadUserDefaults(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return ReadBulkParameterSet(driveAddress, ParameterSetType.UserDefaults, progress, token);
		}

		/// <summary>
		/// Reads one numbered block with the E-series or P-series read command, chosen by subtype;
		/// any other subtype throws NotSupportedException. The address is not range-checked here.
		/// </summary>
		public async Task<int[]> ReadParameterInBulk(int driveAddress, int index, CancellationToken token) {
			OptibusMessageGen2Send cmd = this switch {
				Gen2DriveE3 _ => ObusGen2Factory.Cmd17ParameterSetReadESend(driveAddress, index),
				Gen2DriveP2 _ => ObusGen2Factory.Cmd27ParameterSetReadPSend(driveAddress, index),
				_ => throw new NotSupportedException()
			};

			var response = await SendOptibusMessage<OptibusMessageGen2BulkReceive>(cmd, token).ConfigureAwait(false);
			return response.ParameterValues;
		}
		/// <summary>
		/// The E2 subtype is rejected. User defaults use the same layout 100 blocks higher; for
		/// example, blocks 10 to 50 become 110 to 150. Blocks are read in order and their values
		/// appended to one flat list, which the layout indexes then address.
		/// </summary>
		private async Task<Gen2BulkParameterSet> ReadBulkParameterSet(int driveAddress, ParameterSetType parameterSetType, IProgress<ProgressModel> progress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(this is Gen2DriveE2) {
				throw new NotSupportedException();
			}

			var parameterIntValues = new List<int>();
			var startIndex = ParameterSetOptibusStartIndex + (parameterSetType == ParameterSetType.UserDefaults ? 100 : 0);
			var endIndex = ParameterSetOptibusEndIndex + (parameterSetType == ParameterSetType.UserDefaults ? 100 : 0);
			var progressModel = new ProgressModel {
				Minimum = 0,
				Current = 0,
				Maximum = endIndex - startIndex
			};
			progress?.Report(progressModel);
			try {
				// The end index is inclusive. Cancellation is checked after each block is stored,
				// so a cancelled read stops between blocks.
				for(var i = startIndex; i <= endIndex; i++) {
					var response = await ReadParameterInBulk(driveAddress, i, token).ConfigureAwait(false);
					parameterIntValues.AddRange(response);
					token.ThrowIfCancellationRequested();
					progressModel.Current = i - startIndex;
					progress?.Report(progressModel);
				}

				var parameterValues = new List<ParameterSetValue>();
				// Only the first ParameterValueLength words are parameters; each is paired with
				// its visibility bit from later in the same list.
				for(var i = 0; i < ParameterValueLength; i++) {
					var isVisible = GetIsVisible(i, parameterIntValues);
					parameterValues.Add(new ParameterSetValue(parameterIntValues[i], isVisible));
				}

				var group0Visibility = new Dictionary<int, bool>();
				// On P2 drives, group-zero visibility is decoded only when word 272 (0x110) is
				// non-zero. CreateValuesToSend sets that word to 1 on P2 drives when any
				// group-zero entry is hidden. Otherwise Group0Visibility is returned as null.
				var readGroup0Visibility = this is not Gen2DriveP2 || parameterIntValues[272] != 0;
				if(readGroup0Visibility) {
					ProcessGroup0Visibility(parameterIntValues, group0Visibility);
				}
					
				return new Gen2BulkParameterSet {
					ParameterValues = parameterValues.ToArray(),
					DriveName = parameterIntValues.GetRange(DriveNameStartIndex, 16).IntArrayToString(),
					Group0Visibility = readGroup0Visibility ? group0Visibility : null
				};
			}
			finally {
				// Runs on success, failure and cancellation, so a progress listener always
				// receives a finished report.
				progressModel.IsFinished = true;
				progress?.Report(progressModel);
			}
		}
		/// <summary>
		/// Makes Group0VisibilityCount passes over consecutive words and turns each of a word's 16
		/// bits into an entry keyed from 1. A clear bit means visible. Example: a first word of
		/// 0x0005 marks keys 1 and 3 hidden and keys 2 and 4 to 16 visible; the next word fills
		/// keys 17 to 32.
		/// </summary>
		private void ProcessGroup0Visibility(List<int> parameterIntValues, Dictionary<int, bool> group0Visibility) {
			var j = 0;
			for(var i = BulkTransferOffsetForGroup0Visibility; i < Group0VisibilityCount + BulkTransferOffsetForGroup0Visibility; i++) {
				for(var k = j; k < j + 16; k++) {
					// k / 16 selects the same word as the outer loop's i, because j advances by 16
					// each pass.
					var indexToProcess = BulkTransferOffsetForGroup0Visibility + k / 16;
					var isVisible = ((parameterIntValues[indexToProcess] >> k % 16) & 0x1) == 0;
					group0Visibility.Add(k + 1, isVisible);
				}

				j += 16;
			}
		}
		/// <summary>
		/// The inverse of ProcessGroup0Visibility. Each word is zeroed first, then a bit is set
		/// only for keys stored as false. Missing keys stay visible. Example: {1: false, 3: false}
		/// rebuilds the first word as 0x0005.
		/// </summary>
		private void ReverseProcessGroup0Visibility(Dictionary<int, bool> group0Visibility, int[] parameterIntValues) {
			var j = 0;
			for(var i = BulkTransferOffsetForGroup0Visibility; i < Group0VisibilityCount + BulkTransferOffsetForGroup0Visibility; i++) {
				parameterIntValues[i] = 0;

				for(var k = j; k < j + 16; k++) {
					if(group0Visibility.TryGetValue(k + 1, out var value) && !value) {
						parameterIntValues[i] |= 0x1 << k % 16;
					}
				}

				j += 16;
			}
		}
		/// <summary>
		/// Parameter i has its flag in word ParameterVisibilityStartIndex + (i -
		/// BulkTransferOffsetForVisibility) / 16, at bit (i - offset) % 16. For example, with an
		/// offset of 0, parameter 20 uses bit 4 of the second visibility word. A clear bit means
		/// visible.
		/// </summary>
		private bool GetIsVisible(int bulkTransferIndex, List<int> parameterIntValues) {
			var visibilityIndex = ParameterVisibilityStartIndex + (bulkTransferIndex - BulkTransferOffsetForVisibility) / 16;
			return ((parameterIntValues[visibilityIndex] >> (bulkTransferIndex - BulkTransferOffsetForVisibility) % 16) & 0x1) == 0;
		}

		/// <summary>
		/// Validates the input, builds all blocks in memory, then sends the start header followed
		/// by the data blocks. Nothing reaches the drive if validation or block building throws.
		/// </summary>
		public async Task WriteParameterSet(int driveAddress, Gen2BulkParameterSet parameterSet, int driveCode, int driveSizeRating, IProgress<ProgressModel> progress, CancellationToken token) {
			ValidateWriteParameterSet(driveAddress, parameterSet, driveCode, driveSizeRating);
			var parameterValuesToWrite = CreateValuesToSend(parameterSet);
			var progressModel = new ProgressModel {
				Minimum = 0,
				Current = 0,
				Maximum = ParameterSetOptibusEndIndex - ParameterSetOptibusStartIndex
			};
			progress?.Report(progressModel);
			// The header written to block 255 goes out before any data block.
			await InitialiseParameterSetWrite(driveAddress, driveCode, driveSizeRating, token).ConfigureAwait(false);
			await WriteParameterSet(driveAddress, progress, token, parameterValuesToWrite, progressModel).ConfigureAwait(false);
		}
		/// <summary>
		/// The E2 check comes before the address check, so an E2 drive throws NotSupportedException
		/// even for a bad address. The drive code and size rating only need to be non-negative
		/// here.
		/// </summary>
		private void ValidateWriteParameterSet(int driveAddress, Gen2BulkParameterSet parameterSet, int driveCode, int driveSizeRating) {
			if(this is Gen2DriveE2) {
				throw new NotSupportedException("E2 drive does not support this function");
			}

			AddressInRangeTest(driveAddress);

			if(parameterSet == null) {
				throw new ArgumentNullException(nameof(parameterSet));
			}
			// The value count must match exactly, because CreateValuesToSend places each value at
			// its own index and derives its visibility bit position from that index.
			if(parameterSet.ParameterValues.Length != ParameterValueLength) {
				throw new ArgumentException($"Parameter values array count is not equal to {ParameterValueLength}");
			}
			if(parameterSet.DriveName.Length > DriveNameMaxLength) {
				throw new ArgumentException($"Drive name is longer than {DriveNameMaxLength}");
			}
			if(driveCode < 0) {
				throw new ArgumentException("Drive code cannot be less than 0");
			}
			if(driveSizeRating < 0) {
				throw new ArgumentException("driveSizeRating cannot be less than 0");
			}
		}
		/// <summary>
		/// Sends blocks ParameterSetOptibusStartIndex through ParameterSetOptibusEndIndex
		/// inclusive. The block number is also used as the index into the partitioned list, so list
		/// entry i is the 8 words for block i. The finally block reports completion even when a
		/// send throws.
		/// </summary>
		private async Task WriteParameterSet(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token, List<int[]> parameterValuesToWrite, ProgressModel progressModel) {
			try {
				for(var i = ParameterSetOptibusStartIndex; i <= ParameterSetOptibusEndIndex; i++) {
					OptibusMessageGen2Send cmd = this switch {
						Gen2DriveE3 _ => ObusGen2Factory.Cmd18ParameterSetWriteESend(driveAddress, i, parameterValuesToWrite[i]),
						Gen2DriveP2 _ => ObusGen2Factory.Cmd28ParameterSetWritePSend(driveAddress, i, parameterValuesToWrite[i]),
						_ => throw new NotSupportedException("E2 drive does not support this function")
					};

					await SendOptibusMessage<OptibusMessageGen2ParametersetWriteReceive>(cmd, token).ConfigureAwait(false);
					progressModel.Current = i - ParameterSetOptibusStartIndex;
					progress?.Report(progressModel);
					// Progress is reported before the cancellation check, so the last block
					// actually sent is counted.
					token.ThrowIfCancellationRequested();
				}
			}
			finally {
				progressModel.IsFinished = true;
				progress?.Report(progressModel);
			}
		}
		/// <summary>
		/// Builds the 8-word header sent as block 255. The word order differs by subtype. For E3
		/// the header holds the high byte of the drive code, then the size rating: code 0x1234 with
		/// rating 5 gives {0x12, 5, 0, ...}. For P2 it holds the rating, then the full code.
		/// </summary>
		private Task InitialiseParameterSetWrite(int driveAddress, int driveCode, int driveSizeRating, CancellationToken token) {
			var startCommand = new int[8];
			OptibusMessageAscii cmd;
			switch(this) {
				case Gen2DriveE3:
					startCommand[0] = driveCode >> 8;
					startCommand[1] = driveSizeRating;
					cmd = ObusGen2Factory.Cmd18ParameterSetWriteESend(driveAddress, 255, startCommand);
					break;
				case Gen2DriveP2:
					startCommand[0] = driveSizeRating;
					startCommand[1] = driveCode;
					cmd = ObusGen2Factory.Cmd28ParameterSetWritePSend(driveAddress, 255, startCommand);
					break;
				default:
					throw new NotSupportedException("E2 drive does not support this function");
			}
			return SendOptibusMessage<OptibusMessageGen2ParametersetWriteReceive>(cmd, token);
		}
		/// <summary>
		/// Builds the flat array, starting from all zeros. It copies the parameter values, ORs in
		/// the hidden flags, optionally encodes group-zero visibility, writes the name, and appends
		/// the checksum last so that the checksum covers everything else.
		/// </summary>
		private List<int[]> CreateValuesToSend(Gen2BulkParameterSet parameterSet) {
			var parameterIntValues = new int[ParameterValueArrayLength];
			for(var i = 0; i < parameterSet.ParameterValues.Length; i++) {
				parameterIntValues[i] = parameterSet.ParameterValues[i].ParameterValue;

				var visibilityIndex = ParameterVisibilityStartIndex + (i - BulkTransferOffsetForVisibility) / 16;
				// Only hidden parameters set a bit. Example: with an offset of 0, hidden parameter
				// 17 ORs 1 << 1 into the second visibility word.
				var visibilityValue = (!parameterSet.ParameterValues[i].IsVisible ? 0x1 : 0x0) << (i - BulkTransferOffsetForVisibility) % 16;
				parameterIntValues[visibilityIndex] |= visibilityValue;
			}
			// When no group-zero entry is hidden, or the map is null, those words stay zero, which
			// ProcessGroup0Visibility reads back as all visible.
			if(parameterSet.Group0Visibility != null && parameterSet.Group0Visibility.Values.Any(v => !v)) {
				if(this is Gen2DriveP2) {
					// Index 0x110 is word 272, the marker that ReadBulkParameterSet checks on P2
					// drives before decoding group-zero visibility.
					parameterIntValues[0x110] = 1;
				}
				ReverseProcessGroup0Visibility(parameterSet.Group0Visibility, parameterIntValues);
			}

			// The name is converted to 16 words and overwrites that range of the array.
			var driveNameIntArray = parameterSet.DriveName.StringToIntArray(16);
			for(var i = 0; i < driveNameIntArray.Length; i++) {
				parameterIntValues[DriveNameStartIndex + i] = driveNameIntArray[i];
			}

			AddChecksumToBulkTransfer(parameterIntValues);

			return PartitionBulkValuesReadyForSending(parameterIntValues);
		}
		/// <summary>
		/// Splits the flat array into consecutive 8-word blocks, so entry n holds words 8n to 8n+7.
		/// If the length is not a multiple of 8, the final GetRange throws ArgumentException.
		/// </summary>
		private List<int[]> PartitionBulkValuesReadyForSending(int[] parameterIntValues) {
			var result = new List<int[]>();
			for(var i = 0; i < parameterIntValues.Length; i += 8) {
				var subList = parameterIntValues.ToList().GetRange(i, 8);
				result.Add(subList.ToArray());
			}
			return result;
		}
		/// <summary>
		/// Adds every word except the last, complements the sum bit by bit and keeps the low 16
		/// bits in the last word. Example: words summing to 3 give ~3 = 0xFFFFFFFC, stored as
		/// 0xFFFC. Integer wrap-around during the sum leaves those low 16 bits unchanged.
		/// </summary>
		private static void AddChecksumToBulkTransfer(int[] parameterIntValues) {
			var check_sum = 0;
			for(var i = 0; i < parameterIntValues.Length - 1; i++) {
				check_sum += parameterIntValues[i];
			}
			parameterIntValues[parameterIntValues.Length - 1] = (ushort)~check_sum;
		}

		/// <summary>
		/// Sends drive-control command 4, the default command, through DriveControl.
		/// </summary>
		public virtual Task UserDefault(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return DriveControl(driveAddress, 4, token);
		}

		/// <summary>
		/// Blocks 253 and 254 each hold half of the name. If any character of the joined text is
		/// U+00FF, the name is treated as unset and an empty string is returned.
		/// </summary>
		public async Task<string> ReadDriveName(int driveAddress, CancellationToken token) {
			if(this is Gen2DriveE2) {
				throw new NotSupportedException("E2 drive does not support this function");
			}

			AddressInRangeTest(driveAddress);
			var namePart1 = await ReadNamePart(driveAddress, 253, token).ConfigureAwait(false);
			var namePart2 = await ReadNamePart(driveAddress, 254, token).ConfigureAwait(false);
			var name = namePart1 + namePart2;
			return name.Contains('\u00ff') ? /*no name set*/ string.Empty : name;
		}

		/// <summary>
		/// The block is read with the P-series or E-series read command and its raw data bytes are
		/// decoded as text; other subtypes throw NotSupportedException.
		/// </summary>
		private async Task<string> ReadNamePart(int driveAddress, int parameter, CancellationToken token) {
			OptibusMessageGen2Send cmd = this switch {
				Gen2DriveP2 => ObusGen2Factory.Cmd27ParameterSetReadPSend(driveAddress, parameter),
				Gen2DriveE3 => ObusGen2Factory.Cmd17ParameterSetReadESend(driveAddress, parameter),
				_ => throw new NotSupportedException("Name read not supported on this device")
			};

			var response = await SendOptibusMessage<OptibusMessageGen2BulkReceive>(cmd, token).ConfigureAwait(false);
			return response.Data.UnicodeBytesToString();
		}
		/// <summary>
		/// Waits for the group-zero data to be ready, then makes 32 group-zero reads with indexes 0
		/// to 31 and joins their values in request order.
		/// </summary>
		public virtual async Task<int[]> ReadReadOnlyParameters(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) {
			AddressInRangeTest(driveAddress);

			await WaitForReadOnlyParametersToBeReadyAsync(driveAddress, token).ConfigureAwait(false);

			var count = DriveNameMaxLength;
			var progressModel = new ProgressModel {
				Minimum = 0,
				Maximum = count,
				Current = 0
			};
			progress?.Report(progressModel);
			var parameterValueList = new List<int>();
			try {
				for(var index = 0; index < count; index++) {
					var cmd = ObusGen2Factory.Cmd0FGroupZeroDataReadSend(driveAddress, 0, index);
					var response = await SendOptibusMessage<Gen2Cmd0FGroupZeroDataReadReceive>(cmd, token).ConfigureAwait(false);
					progressModel.Current++;
					progress?.Report(progressModel);
					token.ThrowIfCancellationRequested();
					parameterValueList.AddRange(response.ParameterValues);
				}
				return parameterValueList.ToArray();
			}
			finally {
				progressModel.IsFinished = true;
				progress?.Report(progressModel);
			}
		}
		/// <summary>
		/// Polls the group-zero status request (first argument 1, index 0) until the reported
		/// status is no longer 1. The wait ends after 10 seconds or when the caller cancels,
		/// whichever comes first. There is no delay between polls.
		/// </summary>
		private async Task WaitForReadOnlyParametersToBeReadyAsync(int driveAddress, CancellationToken token) {
			using var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(10));
			using var combinedCancel = CancellationTokenSource.CreateLinkedTokenSource(token, cancelToken.Token);
			var group0ReadRequest = ObusGen2Factory.Cmd0FGroupZeroDataReadSend(driveAddress, 1, 0);
			int status;
			do {
				var statusResponse = await SendOptibusMessage<Gen2Cmd0FGroupZeroDataReadReceive>(group0ReadRequest, combinedCancel.Token).ConfigureAwait(false);
				status = statusResponse.Status;
				// On timeout or caller cancellation this throws OperationCanceledException, unless
				// the send itself has already thrown.
				combinedCancel.Token.ThrowIfCancellationRequested();
			} while(status == 1);
		}
		/// <summary>
		/// Maps commands 1 to 4 to start, stop, reset and default messages; any other number throws
		/// ArgumentOutOfRangeException. A reply whose type does not match the command is reported
		/// as NoResponseException.
		/// </summary>
		private async Task DriveControl(int driveAddress, int command, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			OptibusMessageGen2Send cmd = command switch {
				1 => ObusGen2Factory.Cmd01StartDriveSend(driveAddress),
				2 => ObusGen2Factory.Cmd02StopDriveSend(driveAddress),
				3 => ObusGen2Factory.Cmd03ResetDriveSend(driveAddress),
				4 => ObusGen2Factory.Cmd04DefaultDriveSend(driveAddress),
				_ => null
			};
			if(cmd == null) {
				throw new ArgumentOutOfRangeException(nameof(command), "Command number is out of range");
			}
			var response = await SendOptibusMessage<OptibusMessageGen2SimpleResponse>(cmd, token).ConfigureAwait(false);
			switch(command) {
				case 1 when response is Gen2Cmd01StartDriveReceive: break;
				case 2 when response is Gen2Cmd02StopDriveReceive: break;
				case 3 when response is Gen2Cmd03ResetDriveReceive: break;
				case 4 when response is Gen2Cmd04DefaultDriveReceive: break;
				default: throw new NoResponseException();
			}
		}

		public Task Start(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return DriveControl(driveAddress, 1, token);
		}
		public Task Stop(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return DriveControl(driveAddress, 2, token);
		}

		/// <summary>
		/// The speed is given in the drive's internal units and must be non-negative; it is passed
		/// through unchanged.
		/// </summary>
		public Task WriteSpeedReference(int driveAddress, int speedReference, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(speedReference < 0) {
				throw new ArgumentException("speed reference in internal format cannot be negative");
			}
			var cmd = ObusGen2Factory.Cmd0AWriteSpeedReferenceSend(driveAddress, speedReference);
			return SendOptibusMessage<Gen2Cmd0AWriteSpeedReferenceReceive>(cmd, token);
		}
		public Task Reset(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return DriveControl(driveAddress, 3, token);
		}

		/// <summary>
		/// The P2 check and the address check are done by ReadP2PlcRegisterInfo.
		/// </summary>
		public async Task<Gen2PlcParameterInfo> ReadPlcInformation(int driveAddress, CancellationToken token) {
			return new Gen2PlcParameterInfo(await ReadP2PlcRegisterInfo(driveAddress, token));
		}
		/// <summary>
		/// Read PLC register info.
		/// </summary>
		/// <exception cref="NotSupportedException">Drives that are not P2 based</exception>
		/// <exception cref="NoResponseException">No Response</exception>
		protected async Task<Gen2Cmd2EDataReadPlcRegisters> ReadP2PlcRegisterInfo(int driveAddress, CancellationToken token) {
			// P2 only. A reply whose data is not PLC register information is treated as no
			// response.
			if(this is not Gen2DriveP2) {
				throw new NotSupportedException("only P2 based drives support this function");
			}

			AddressInRangeTest(driveAddress);
			var cmd = ObusGen2Factory.Cmd2EUserParameterInformationReadingPSend(driveAddress, 0, 0);
			var response = (await SendOptibusMessage<Gen2Cmd2EUserParameterInformationReadingReceive>(cmd, token).ConfigureAwait(false))
			   .Data as Gen2Cmd2EDataReadPlcRegisters;
			if(response != null) {
				return response;
			}
			throw new NoResponseException();
		}

		/// <summary>
		/// True when the status read by ReadScopeSettings carries the trigger-data-ready flag.
		/// </summary>
		public virtual async Task<bool> IsScopeTriggerDataAvailable(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var status = await ReadScopeSettings(driveAddress, token).ConfigureAwait(false);
			return status.ScopeStatus.HasFlag(ScopeStatusInfo.IsTriggerDataReady);
		}
		public virtual async Task<ScopeSettings> ReadScopeSettings(int driveAddress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			// Sub-command 255 with an empty description object asks the drive for its current
			// scope settings.
			var cmd = ObusGen2Factory.Cmd2DScopeDataTransferPSend(driveAddress, subCommand: 255, new Gen2Cmd2DMessageDataDescription());
			var response = (await SendOptibusMessage<Gen2Cmd2DScopeDataTransferReceive>(cmd, token).ConfigureAwait(false))
			   .Data as Gen2Cmd2DMessageDataDescription;
			// Any other data type in the reply throws NoResponseException. On success
			// IsStatusDataValid is set to true and the raw status value is cast to the flag enum.
			if(response != null) {
				return new ScopeSettings {
					TripCode = response.TripCode,
					DigitalInput = response.DigitalInput,
					PreTrigger = response.PreTrigger,
					SampleTime = response.SampleTime,
					ScopeCommand = response.ScopeCommand,
					IsStatusDataValid = true,
					ScopeStatus = (ScopeStatusInfo)response.ScopeStatusValue,
					TriggerLevel = response.TriggerLevel,
					TriggerMode = response.TriggerMode,
					TriggerSlope = response.TriggerSlope,
					Channel1Index = response.Channel1Index,
					Channel2Index = response.Channel2Index,
					Channel3Index = response.Channel3Index,
					Channel4Index = response.Channel4Index
				};
			}
			throw new NoResponseException();
		}
		/// <summary>
		/// Walks the four channel slots in order. The channel number sent is the slot position 1 to
		/// 4, not the index value. A zero index adds an empty array so the four results keep their
		/// positions. For each used slot, data indexes 0 through dataPacketSizeInWords inclusive
		/// are requested, and their samples are appended in order.
		/// </summary>
		public virtual async Task<GenScopeTriggerData> ReadScopeTriggerData(int driveAddress, byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, IProgress<ProgressModel> progress, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var channelIndexes = new[] { channel1Index, channel2Index, channel3Index, channel4Index };
			const int dataPacketSizeInWords = 63;
			var allChannelDataList = new List<int[]>();
			// The progress maximum counts 63 packets for each non-zero channel index; for example,
			// two used channels give 126.
			var dataPacketsToSend = dataPacketSizeInWords * channelIndexes.Count(p => p != 0);
			var progressModel = new ProgressModel {
				Minimum = 0,
				Maximum = dataPacketsToSend,
				Current = 0
			};
			progress?.Report(progressModel);

			var channelNumber = 0;
			try {
				foreach(var channelIndex in channelIndexes) {
					channelNumber++;
					if(channelIndex == 0) {
						allChannelDataList.Add(Array.Empty<int>());
					}
					else {
						var channelDataList = new List<int>();
						for(var j = 0; j <= dataPacketSizeInWords; j++) {
							var data = new Gen2Cmd2DChannelData { DataIndex = j };
							progressModel.Current += 1;
							progress?.Report(progressModel);
							var cmd = ObusGen2Factory.Cmd2DScopeDataTransferPSend(driveAddress, channelNumber, data);
							var response = (await SendOptibusMessage<Gen2Cmd2DScopeDataTransferReceive>(cmd, token).ConfigureAwait(false))
							   .Data;
							if(response is Gen2Cmd2DChannelData receivedData) {
								channelDataList.AddRange(receivedData.ChannelDataArray);
							}
							else if(response is Gen2Cmd2DScopeStatus) {
								throw new InvalidOperationException("No trigger available");
							}
							else {
								throw new NoResponseException();
							}
							token.ThrowIfCancellationRequested();
						}
						allChannelDataList.Add(channelDataList.ToArray());
					}
				}
			}
			finally {
				progressModel.IsFinished = true;
				progress?.Report(progressModel);
			}

			return new GenScopeTriggerData {
				Channel1Data = allChannelDataList[0],
				Channel2Data = allChannelDataList[1],
				Channel3Data = allChannelDataList[2],
				Channel4Data = allChannelDataList[3]
			};
		}
		/// <summary>
		/// Checks for null settings before handing them to ScopeTransfer.
		/// </summary>
		public virtual Task<Gen2ScopeData> SetupTriggerInDrive(int driveAddress, ScopeSettings settingsForTrigger, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(settingsForTrigger == null) {
				throw new ArgumentNullException(nameof(settingsForTrigger));
			}
			return ScopeTransfer(driveAddress, settingsForTrigger, token);
		}
		/// <summary>
		/// Builds scope settings with the given channel indexes, a SampleTime of 10 and every other
		/// field 0, and sends them through the same control transfer as SetupTriggerInDrive.
		/// </summary>
		public virtual Task<Gen2ScopeData> ReadChannelValues(int driveAddress, byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var scopeSettings = new ScopeSettings {
				Channel1Index = channel1Index,
				Channel2Index = channel2Index,
				Channel3Index = channel3Index,
				Channel4Index = channel4Index,
				TripCode = 0,
				DigitalInput = 0,
				PreTrigger = 0,
				SampleTime = 10,
				ScopeCommand = 0,
				TriggerLevel = 0,
				TriggerMode = 0,
				TriggerSlope = 0
			};
			return ScopeTransfer(driveAddress, scopeSettings, token);
		}
		/// <summary>
		/// Sends sub-command 0 with the full control block and expects a scope-status reply, which
		/// carries pole pairs, base speed and one value per channel. TimeTag is the local UTC time
		/// when the reply was mapped, not a time read from the drive.
		/// </summary>
		private async Task<Gen2ScopeData> ScopeTransfer(int driveAddress, ScopeSettings settingsForTrigger, CancellationToken token) {
			AddressInRangeTest(driveAddress);

			if(settingsForTrigger == null) {
				throw new ArgumentNullException(nameof(settingsForTrigger));
			}
			var data = new Gen2Cmd2DScopeControl {
				TripCode = settingsForTrigger.TripCode,
				DigitalInput = settingsForTrigger.DigitalInput,
				TriggerSlope = settingsForTrigger.TriggerSlope,
				Channel1Index = settingsForTrigger.Channel1Index,
				Channel2Index = settingsForTrigger.Channel2Index,
				Channel3Index = settingsForTrigger.Channel3Index,
				Channel4Index = settingsForTrigger.Channel4Index,
				PreTrigger = settingsForTrigger.PreTrigger,
				SampleTime = settingsForTrigger.SampleTime,
				ScopeCommand = settingsForTrigger.ScopeCommand,
				TriggerLevel = settingsForTrigger.TriggerLevel,
				TriggerMode = settingsForTrigger.TriggerMode
			};
			var cmd = ObusGen2Factory.Cmd2DScopeDataTransferPSend(driveAddress, subCommand: 0, data);
			var response = (await SendOptibusMessage<Gen2Cmd2DScopeDataTransferReceive>(cmd, token).ConfigureAwait(false))
			   .Data as Gen2Cmd2DScopeStatus;
			if(response != null) {
				return new Gen2ScopeData {
					PolePairs = response.PolePairs,
					BaseSpeed = response.BaseSpeed,
					TimeTag = DateTime.UtcNow,
					Channel1Data = response.Channel1Data,
					Channel2Data = response.Channel2Data,
					Channel3Data = response.Channel3Data,
					Channel4Data = response.Channel4Data,
					Status = (ScopeStatusInfo)response.ScopeStatusValue
				};
			}
			throw new NoResponseException();
		}

		/// <summary>
		/// Each call makes a new Gen2DriveProgramming helper over the same connection and this
		/// instance. It passes null for the new-drive information and forwards the caller's
		/// keepCurrentSettings.
		/// </summary>
		public Task UpdateFirmware(
			IProgress<ProgressModel> progress,
			int driveAddress,
			DriveUpdateMode updateMode,
			string? ioFirmwareFilePath,
			string? powerStageFilePath,
			bool keepCurrentSettings,
			DriveInformation driveInfo,
			CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var requestor = new Gen2DriveProgramming(CommsConnection, this);
			return requestor.UpdateDriveFirmware(
				progress,
				driveAddress,
				updateMode,
				driveInfo,
				ioFirmwareFilePath,
				powerStageFilePath,
				keepCurrentSettings,
				newDriveInformation: null,
				token);
		}
		/// <summary>
		/// Delegates the folder scan to a new Gen2DriveProgramming helper after the address check.
		/// </summary>
		public Task<FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFiles(
			IProgress<ProgressModel> progress,
			int driveAddress,
			DriveUpdateMode updateMode,
			string folderPath,
			DriveInformation driveInfo,
			CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var requestor = new Gen2DriveProgramming(CommsConnection, this);
			return requestor.CheckFolderForCompatibleFirmwareFiles(progress, driveAddress, driveInfo, updateMode, folderPath, token);
		}
		/// <summary>
		/// Uses the same update path as UpdateFirmware, but always passes keepCurrentSettings false
		/// and the supplied new-drive information.
		/// </summary>
		public Task SetupNewDrive(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string ioFirmwareFilePath, string? powerStageFilePath, NewDriveInformation newDriveInformation, DriveInformation driveInfo, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			var requestor = new Gen2DriveProgramming(CommsConnection, this);
			return requestor.UpdateDriveFirmware(progress, driveAddress, updateMode, driveInfo, ioFirmwareFilePath, powerStageFilePath, keepCurrentSettings: false, newDriveInformation, token);
		}

		public Task SetDriveToUpdateMode(int driveAddress, int driveIdCode, DriveMode modeToSetTo, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			return SetDriveToProgrammingMode(driveAddress, driveIdCode, modeToSetTo, token);
		}
		/// <summary>
		/// True only for 0x2xxx codes whose high byte is not 0x28 or 0x29. Examples: 0x2208 is
		/// true; 0x2801 and 0x1208 are false.
		/// </summary>
		internal static bool IsCompact2Drive(int driveIdCode) {
			if((driveIdCode & 0xF000) != 0x2000) {
				return false;
			}

			var driveType = driveIdCode & 0xFF00;
			if(driveType == 0x2800 || driveType == 0x2900) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Ethernet connections are rejected. The isEco test chooses both the target parameter and
		/// the value encoding. E2 and E3 subtypes, codes 0x1688 and 0x16AA, and codes for which
		/// DriveUtils.IsDriveValrira is true are not counted as eco.
		/// </summary>
		internal async Task SetDriveToProgrammingMode(int driveAddress, int driveCode, DriveMode mode, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(CommsConnection?.Connection is EthernetConnection) {
				throw new NotSupportedException("Cannot update drive via ethernet connection!");
			}
			var isEco = driveCode != 0x1688 && driveCode != 0x16AA && this is not (Gen2DriveE2 or Gen2DriveE3) && !DriveUtils.IsDriveValrira((ushort)driveCode);
			var groupNumber = isEco ? 6 : 0;
			var parameterNumber = isEco ? 1 : 0;
			var subParameter = isEco ? 0 : 255;
			// Example: requesting Prog1 and Prog2 writes 1 to group 6, parameter 1, sub 0 on an
			// eco drive. On other drives it writes 0xC000 to group 0, parameter 0, sub 255. Prog1
			// alone gives 2 or 0x8000, and Prog2 alone gives 3 or 0x4000.
			var modeToWrite = (mode.HasFlag(DriveMode.Prog1), mode.HasFlag(DriveMode.Prog2)) switch {
				(true, true) => isEco ? 1 : 0xC000,
				(true, false) => isEco ? 2 : 0x8000,
				(false, true) => isEco ? 3 : 0x4000,
				_ => throw new ArgumentException("Must set programming mode", nameof(mode))
			};
			// Only NoResponseException is swallowed; any other failure of the write propagates.
			try {
				await WriteSingleParameter(driveAddress, groupNumber, parameterNumber, subParameter, modeToWrite, token).ConfigureAwait(false);
			} catch(NoResponseException) {
				//drive may not respond while switching to programming mode
			}
		}

		/// <summary>
		/// Requires exactly 6 bytes and packs each pair into a 16-bit word with the first byte
		/// high; for example, {0x12, 0x34, ...} gives a first word of 0x1234. The words go to
		/// sub-indexes 251, 250 and 249 in that order, and a final write of 4 to sub-index 255
		/// comes after the content. These messages use raw indexes and skip
		/// GetIndexValuesForParameterAccess.
		/// </summary>
		public async Task WriteBytesToDisplay(int driveAddress, byte[] bytes, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(bytes == null) {
				throw new ArgumentNullException(nameof(bytes));
			}
			if(bytes.Length != 6) {
				throw new ArgumentException("Message byte count must be 6");
			}

			static ushort CombineBytes(byte upper, byte lower) => (ushort)((upper << 8) + lower);

			var pos1 = CombineBytes(bytes[0], bytes[1]);
			var pos2 = CombineBytes(bytes[2], bytes[3]);
			var pos3 = CombineBytes(bytes[4], bytes[5]);

			var msgCmds = new[] {
				ObusGen2Factory.Cmd08WriteParameterValueSend(driveAddress, 0, 0, 251, pos1),
				ObusGen2Factory.Cmd08WriteParameterValueSend(driveAddress, 0, 0, 250, pos2),
				ObusGen2Factory.Cmd08WriteParameterValueSend(driveAddress, 0, 0, 249, pos3),
				ObusGen2Factory.Cmd08WriteParameterValueSend(driveAddress, 0, 0, 255, 4)
			};
			foreach(var cmd in msgCmds) {
				await SendOptibusMessage<Gen2Cmd08WriteParameterValueReceive>(cmd, token).ConfigureAwait(false);
			}
		}
		/// <summary>
		/// A null or empty message throws ArgumentNullException before encoding.
		/// </summary>
		public Task WriteMessageToDisplay(int driveAddress, string msg, CancellationToken token) {
			AddressInRangeTest(driveAddress);
			if(string.IsNullOrEmpty(msg)) {
				throw new ArgumentNullException(nameof(msg));
			}
			var bytes = DisplayStringToBytes(msg);
			return WriteBytesToDisplay(driveAddress, bytes, token);
		}

		/// <summary>
		/// Fills up to 6 positions, one encoded character each, and leaves unused positions as zero
		/// bytes. A '.' after a character whose byte has bit 7 clear is ORed into that previous
		/// byte instead of taking a new position; for example, "1.5" uses two positions. The loop
		/// stops once 6 positions are filled, so in "123456." the final dot is dropped.
		/// </summary>
		private byte[] DisplayStringToBytes(string msg) {
			var resultBytes = new byte[6];
			var resultIndex = 0;
			var encodedChars = msg.Select(Encode);
			foreach(var @char in encodedChars) {
				var code = (byte)@char;
				if(@char == DisplayCharacterEncoding.Decimal && resultIndex > 0) {
					var lastByte = resultBytes[resultIndex - 1];
					var firstBitSet = (lastByte & 0b10000000) != 0;
					if(!firstBitSet) {
						resultBytes[resultIndex - 1] = (byte)(lastByte | code);
						continue;
					}
				}
				resultBytes[resultIndex] = code;
				resultIndex++;

				if(resultIndex == 6) {
					break;
				}
			}

			return resultBytes;
		}
		/// <summary>
		/// Characters above 255 and any character with no mapping come back as Blank. Digits, ASCII
		/// letters and everything else each go to their own lookup; for example, 'K', 'M', 'W', 'X'
		/// and 'Z' have no entry and become Blank.
		/// </summary>
		private DisplayCharacterEncoding Encode(char c) {
			var encodedValue = DisplayCharacterEncoding.Blank;

			// Each local lookup assigns encodedValue as well as returning it, and its default arm
			// keeps the current value, which is Blank.
			DisplayCharacterEncoding GetNumber() => encodedValue = c switch {
				'0' => DisplayCharacterEncoding.Zero,
				'1' => DisplayCharacterEncoding.One,
				'2' => DisplayCharacterEncoding.Two,
				'3' => DisplayCharacterEncoding.Three,
				'4' => DisplayCharacterEncoding.Four,
				'5' => DisplayCharacterEncoding.Five,
				'6' => DisplayCharacterEncoding.Six,
				'7' => DisplayCharacterEncoding.Seven,
				'8' => DisplayCharacterEncoding.Eight,
				'9' => DisplayCharacterEncoding.Nine,
				_ => encodedValue
			};
			// Some letters reuse digit or shared shapes: 'O' becomes Zero, 'I' One, 'S' Five, 'g'
			// Nine, and 'V' the same U shape; for most other letters both cases map to one shape.
			DisplayCharacterEncoding GetChar() => encodedValue = c switch {
				'A' or 'a' => DisplayCharacterEncoding.A,
				'B' or 'b' => DisplayCharacterEncoding.b,
				'C' => DisplayCharacterEncoding.C,
				'c' => DisplayCharacterEncoding.c,
				'D' or 'd' => DisplayCharacterEncoding.d,
				'E' or 'e' => DisplayCharacterEncoding.E,
				'F' or 'f' => DisplayCharacterEncoding.F,
				'G' => DisplayCharacterEncoding.G,
				'g' => DisplayCharacterEncoding.Nine,
				'H' => DisplayCharacterEncoding.H,
				'h' => DisplayCharacterEncoding.h,
				'I' => DisplayCharacterEncoding.One,
				'i' => DisplayCharacterEncoding.BottomRight,
				'J' or 'j' => DisplayCharacterEncoding.j,
				'L' => DisplayCharacterEncoding.L,
				'l' => DisplayCharacterEncoding.l,
				'N' => DisplayCharacterEncoding.N,
				'n' => DisplayCharacterEncoding.n,
				'O' => DisplayCharacterEncoding.Zero,
				'o' => DisplayCharacterEncoding.o,
				'P' or 'p' => DisplayCharacterEncoding.P,
				'Q' or 'q' => DisplayCharacterEncoding.q,
				'R' or 'r' => DisplayCharacterEncoding.r,
				'S' or 's' => DisplayCharacterEncoding.Five,
				'T' or 't' => DisplayCharacterEncoding.t,
				'U' => DisplayCharacterEncoding.U,
				'u' => DisplayCharacterEncoding.u,
				'V' or 'v' => DisplayCharacterEncoding.U,
				'Y' or 'y' => DisplayCharacterEncoding.y,
				_ => encodedValue
			};
			// Opening brackets reuse the C shape; closing brackets share a single CloseBracket
			// shape.
			DisplayCharacterEncoding GetOther() => encodedValue = c switch {
				' ' => DisplayCharacterEncoding.Blank,
				'.' => DisplayCharacterEncoding.Decimal,
				'-' => DisplayCharacterEncoding.Middle,
				'"' => DisplayCharacterEncoding.Quote,
				'\'' or '`' => DisplayCharacterEncoding.TopLeft,
				'(' or '[' or '{' => DisplayCharacterEncoding.C,
				')' or ']' or '}' => DisplayCharacterEncoding.CloseBracket,
				'=' => DisplayCharacterEncoding.Equal,
				'_' => DisplayCharacterEncoding.Bottom,
				_ => encodedValue
			};

			if(c > 255) {
				return encodedValue;
			}

			// Safe here because the check above limits the value to 0 to 255; characters from 128
			// to 255 fall through to GetOther and mostly become Blank.
			var charCode = Convert.ToByte(c);

			var isNumber = charCode is >= 48 and <= 57;
			var isChar = charCode is >= 97 and <= 122 or >= 65 and <= 90;
			if(isNumber) {
				encodedValue = GetNumber();

			}
			else if(isChar) {
				encodedValue = GetChar();
			}
			else {
				encodedValue = GetOther();
			}

			return encodedValue;
		}

		/// <summary>
		/// Writes six zero bytes through WriteBytesToDisplay, which ends by writing 4 to sub-index
		/// 255. It then writes 0 to group 0, parameter 0, sub 255 through WriteSingleParameter, so
		/// this last write goes through the subclass index mapping.
		/// </summary>
		public async Task ClearMessageFromDisplay(int driveAddress, CancellationToken token) {
			await WriteBytesToDisplay(driveAddress, new byte[6], token).ConfigureAwait(false);
			await WriteSingleParameter(driveAddress, 0, 0, 255, 0, token).ConfigureAwait(false);
		}
	}
}
