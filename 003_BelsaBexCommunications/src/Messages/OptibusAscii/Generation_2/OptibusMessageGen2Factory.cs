/*
 * Turns received Optibus Gen 2 frames into typed receive-message objects, and builds the typed
 * send messages that callers transmit. BuildOptibusMessage reads the first byte and picks a path.
 * Normal-operation and Optistick frames are dispatched by a two-character hex command number at
 * positions 3 and 4. IO and power programming frames first lose a trailing carriage return, then
 * are dispatched by a record type read from the frame. The Send factories construct a new message
 * from their arguments, and a few of them cast, fix or pack a value first; the class has no
 * fields, so its methods need no call order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2
{
    /// <summary>
    /// Holds no state. Every call returns a newly built message, and the start-flag predicates at
    /// the bottom decide which path BuildOptibusMessage takes.
    /// </summary>
    internal sealed class OptibusMessageGen2Factory
    {
        /// <summary>
        /// Returns null for a null or empty array, and also for a start flag outside the recognised
        /// set. Otherwise it returns the object chosen by command number or record type. Parsing
        /// failures surface as OptibusInvalidCmdException, not as null.
        /// </summary>
        public OptibusMessageGen2Receive BuildOptibusMessage(byte[] messageBytes)
        {
            OptibusMessageGen2Receive messageToReturn = null;

            // The property pattern matches only a non-null array with at least one byte, so both
            // null and zero-length input end here before messageBytes[0] is read.
            if (messageBytes is not { Length: > 0 })
            {
                return null;
            }

            var startFlag = messageBytes[0];

            // Normal-operation and Optistick frames share one layout: the command number sits at
            // the same two positions in both, so they use one dispatch table.
            if (IsMessageOptibusInNormalOperation(startFlag) || IsOptistickMsg(startFlag))
            {
                // Throws OptibusInvalidCmdException when the frame is shorter than five bytes or
                // those two characters do not convert.
                var commandNumber = GetCommandNumberFromBytes(messageBytes);

                messageToReturn = GetMessageFromCommandNumber(messageBytes, commandNumber);
            }
            else if (IsIo(startFlag) || IsPower(startFlag))
            {
                // Programming responses have no command number at positions 3–4, so they go to a
                // separate decoder keyed on record type.
                messageToReturn = GetProgrammingMessage(messageBytes, startFlag);
            }

            // Still null here only when the start flag matched none of the five flags checked by
            // the predicates below.
            return messageToReturn;
        }

        /// <summary>
        /// Strips the terminator, reads the record type in the IO or the power layout, and hands
        /// the trimmed bytes to the matching record-type switch.
        /// </summary>
        private OptibusMessageGen2Receive GetProgrammingMessage(byte[] messageBytes, byte startFlag)
        {
            var lastByte = messageBytes[messageBytes.Length - 1];
            // Only one trailing carriage return is removed; a frame without one is passed on
            // unchanged.
            if (lastByte == OptibusMessageAscii.CarriageReturn)
            {
                // Array.Resize allocates a new shorter array and rebinds only this local
                // parameter, so the caller's array still ends with its carriage return. A one-byte
                // frame becomes empty here, and the record-type read then throws
                // OptibusInvalidCmdException.
                Array.Resize(ref messageBytes, messageBytes.Length - 1);
            }

            // IO frames take their record type from two characters; power frames take it from a
            // single character at position 1.
            var recordType = IsIo(startFlag) ? GetRecordTypeIo(messageBytes) : GetRecordTypePower(messageBytes);

            return IsIo(startFlag)
                ? GetIoMessageFromRecordType(messageBytes, recordType)
                : GetPowerMessageFromRecordType(messageBytes, recordType);
        }

        /// <summary>
        /// Converts the two bytes at positions 3 and 4 with radix 16, giving a value from 0x00 to
        /// 0xFF that selects a case in GetMessageFromCommandNumber.
        /// </summary>
        private static int GetCommandNumberFromBytes(byte[] messageBytes)
        {
            int commandNumber;
            try
            {
                // For example, the characters '2' and 'A' at positions 3 and 4 read as 0x2A and
                // select Gen2Cmd2AWritePlcReceive.
                commandNumber = OptibusUtilities.AsciiBytesToInt(new[] { messageBytes[3], messageBytes[4] }, 16);
            }
            catch (Exception ex)
            {
                // Catching every exception means an index error on a frame shorter than five bytes
                // is reported the same way as a bad hex character.
                throw new OptibusInvalidCmdException("Invalid command number", ex);
            }

            return commandNumber;
        }

        /// <summary>
        /// Maps a command number to its receive class and passes it the complete frame, start flag
        /// included. Each receive class parses its own fields.
        /// </summary>
        private static OptibusMessageGen2Receive GetMessageFromCommandNumber(IReadOnlyCollection<byte> messageBytes,
            int commandNumber)
        {
            OptibusMessageGen2Receive messageToReturn;

            switch (commandNumber)
            {
                // Cases 0x00 to 0x0F are mapped one to one to a receive class each.
                case 0x00:
                    messageToReturn = new Gen2Cmd00HandshakeReceive(messageBytes);
                    break;

                case 0x01:
                    messageToReturn = new Gen2Cmd01StartDriveReceive(messageBytes);
                    break;

                case 0x02:
                    messageToReturn = new Gen2Cmd02StopDriveReceive(messageBytes);
                    break;

                case 0x03:
                    messageToReturn = new Gen2Cmd03ResetDriveReceive(messageBytes);
                    break;

                case 0x04:
                    messageToReturn = new Gen2Cmd04DefaultDriveReceive(messageBytes);
                    break;

                case 0x05:
                    messageToReturn = new Gen2Cmd05DriveStatusReceive(messageBytes);
                    break;

                case 0x06:
                    messageToReturn = new Gen2Cmd06DisplayInformationReceive(messageBytes);
                    break;

                case 0x07:
                    messageToReturn = new Gen2Cmd07ReadParameterValueReceive(messageBytes);
                    break;

                case 0x08:
                    messageToReturn = new Gen2Cmd08WriteParameterValueReceive(messageBytes);
                    break;

                case 0x09:
                    messageToReturn = new Gen2Cmd09WriteParameterListReceive(messageBytes);
                    break;

                case 0x0A:
                    messageToReturn = new Gen2Cmd0AWriteSpeedReferenceReceive(messageBytes);
                    break;

                case 0x0B:
                    messageToReturn = new Gen2Cmd0BDriveMessageDisplayReceive(messageBytes);
                    break;

                case 0x0C:
                    messageToReturn = new Gen2Cmd0CRtcControlReceive(messageBytes);
                    break;

                case 0x0D:
                    messageToReturn = new Gen2Cmd0DSpecialFunctionControlReceive(messageBytes);
                    break;

                case 0x0E:
                    messageToReturn = new Gen2Cmd0EStartWithoutTripReceive(messageBytes);
                    break;

                case 0x0F:
                    messageToReturn = new Gen2Cmd0FGroupZeroDataReadReceive(messageBytes);
                    break;

                // Commands 0x10–0x1F are paired with the E-suffixed send factories below, and
                // 0x20–0x2F with the P-suffixed ones.
                case 0x10:
                    messageToReturn = new Gen2Cmd10RatingInfoMessageReceive(messageBytes);
                    break;

                case 0x11:
                    messageToReturn = new Gen2Cmd11StatusAndControlRegistersReceive(messageBytes);
                    break;

                case 0x12:
                    messageToReturn = new Gen2Cmd12DisplayValue1Receive(messageBytes);
                    break;

                case 0x13:
                    messageToReturn = new Gen2Cmd13DisplayValue2Receive(messageBytes);
                    break;

                case 0x14:
                    messageToReturn = new Gen2Cmd14DownloadSpeedRef1Receive(messageBytes);
                    break;

                case 0x15:
                    messageToReturn = new Gen2Cmd15DownloadSpeedRef2Receive(messageBytes);
                    break;

                case 0x16:
                    messageToReturn = new Gen2Cmd16DigitalPotFreezeReceive(messageBytes);
                    break;
                case 0x17:
                    messageToReturn = new Gen2Cmd17ParameterSetReadReceive(messageBytes);
                    break;

                case 0x18:
                    messageToReturn = new OptibusMessageGen2Cmd18ParameterSetWriteReceive(messageBytes);
                    break;

                case 0x19:
                    messageToReturn = new Gen2Cmd19FactoryDefaultDriveReceive(messageBytes);
                    break;

                // 0x1A, 0x1B, 0x1D and 0x1E have no case and fall to the default branch.
                case 0x1C:
                    messageToReturn = new Gen2Cmd1CGetParameterIndexReceive(messageBytes);
                    break;

                case 0x1F:
                    messageToReturn = new Gen2Cmd1FDallatiaVssDxeExtSetReceive(messageBytes);
                    break;

                // 0x22 has no case in this range and becomes Gen2CmdUnknownReceive.
                case 0x20:
                    messageToReturn = new Gen2Cmd20RatingInfoMessageReceive(messageBytes);
                    break;

                case 0x21:
                    messageToReturn = new Gen2Cmd21StatusAndControlRegistersReceive(messageBytes);
                    break;

                case 0x23:
                    messageToReturn = new Gen2Cmd23DisplayValueReceive(messageBytes);
                    break;

                case 0x24:
                    messageToReturn = new Gen2Cmd24DownloadSpeedRef1Receive(messageBytes);
                    break;

                case 0x25:
                    messageToReturn = new Gen2Cmd25DownloadSpeedRef2Receive(messageBytes);
                    break;

                case 0x26:
                    messageToReturn = new Gen2Cmd26DigitalPotUpdateReceive(messageBytes);
                    break;
                case 0x27:
                    messageToReturn = new Gen2Cmd27ParameterSetReadReceive(messageBytes);
                    break;

                case 0x28:
                    messageToReturn = new OptibusMessageGen2Cmd28ParameterSetWriteReceive(messageBytes);
                    break;

                case 0x29:
                    messageToReturn = new Gen2Cmd29ReadPlcReceive(messageBytes);
                    break;

                case 0x2A:
                    messageToReturn = new Gen2Cmd2AWritePlcReceive(messageBytes);
                    break;

                case 0x2B:
                    messageToReturn = new Gen2Cmd2BFactoryDefaultDriveReceive(messageBytes);
                    break;

                case 0x2C:
                    messageToReturn = new Gen2Cmd2CGetParameterIndexReceive(messageBytes);
                    break;

                case 0x2D:
                    messageToReturn = new Gen2Cmd2DScopeDataTransferReceive(messageBytes);
                    break;

                case 0x2E:
                    messageToReturn = new Gen2Cmd2EUserParameterInformationReadingReceive(messageBytes);
                    break;

                case 0x2F:
                    messageToReturn = new Gen2Cmd2FUserDisplayValueAndMessagePollingPlcReceive(messageBytes);
                    break;

                // Numbers from 0x30 up to 0xD4 have no case and fall to the default branch.
                case 0xD5:
                    messageToReturn = new Gen2CmdD5SetBluetoothPinCodeReceive(messageBytes);
                    break;

                // Cases from 0xE0 onward are paired with send factories further down that take no
                // drive address.
                case 0xE0:
                    messageToReturn = new Gen2CmdE0ReadE3Group0Receive(messageBytes);
                    break;

                case 0xE1:
                    messageToReturn = new Gen2CmdE1ReadP2Group0Receive(messageBytes);
                    break;

                case 0xE2:
                    messageToReturn = new Gen2CmdE2ReadEcoGroup0Receive(messageBytes);
                    break;

                case 0xE5:
                    messageToReturn = new Gen2CmdE5OptistickBootloaderControlReceive(messageBytes);
                    break;
                
                case 0xE6:
                    messageToReturn = new Gen2CmdE6BootLoaderConfigReceive(messageBytes);
                    break;

                case 0xE7:
                    messageToReturn = new Gen2CmdE7DataCommandReceive(messageBytes);
                    break;

                case 0xE8:
                    messageToReturn = new Gen2CmdE8CommitReceive(messageBytes);
                    break;

                case 0xE9:
                    messageToReturn = new Gen2CmdE9OptistickSpecialCommandReceive(messageBytes);
                    break;

                case 0xF0:
                    messageToReturn = new Gen2CmdF0OptistickVersionInfoReceive(messageBytes);
                    break;

                case 0xF1:
                    messageToReturn = new Gen2CmdF1EParametersReadReceive(messageBytes);
                    break;

                case 0xF2:
                    messageToReturn = new Gen2CmdF2EParametersWriteReceive(messageBytes);
                    break;

                case 0xF3:
                    messageToReturn = new Gen2CmdF3P2ParametersReadReceive(messageBytes);
                    break;

                case 0xF4:
                    messageToReturn = new Gen2CmdF4P2ParametersWriteReceive(messageBytes);
                    break;

                case 0xF5:
                    messageToReturn = new Gen2CmdF5PlcReadReceive(messageBytes);
                    break;

                case 0xF6:
                    messageToReturn = new Gen2CmdF6PlcWriteReceive(messageBytes);
                    break;

                case 0xF7:
                    messageToReturn = new Gen2CmdF7DriveScanReceive(messageBytes);
                    break;

                case 0xF8:
                    messageToReturn = new Gen2CmdF8OptistickNameReceive(messageBytes);
                    break;

                case 0xF9:
                    messageToReturn = new Gen2CmdF9EcoParametersReadReceive(messageBytes);
                    break;

                case 0xFA:
                    messageToReturn = new Gen2CmdFAEcoParametersWriteReceive(messageBytes);
                    break;

                // 0xFF is a dedicated error reply. Programming error records are also rebuilt into
                // this class by ConvertProgMsgToError.
                case 0xFF:
                    messageToReturn = new Gen2CmdFFErrorReceive(messageBytes);
                    break;

                // Any number without a case still yields an object, so this method never returns
                // null. The caller gets Gen2CmdUnknownReceive carrying the raw bytes.
                default:
                    messageToReturn = new Gen2CmdUnknownReceive(messageBytes);
                    break;
            }

            return messageToReturn;
        }

        /// <summary>
        /// The address is narrowed to a byte, so values above 255 wrap; 257, for example, becomes
        /// 1. The true flag is the only difference from Ping.
        /// </summary>
        public Gen2Cmd00HandshakeSend Cmd00HandshakeSend(int address)
        {
            return new Gen2Cmd00HandshakeSend((byte)address, true);
        }

        /// <summary>
        /// Builds the same handshake class as Cmd00HandshakeSend, but with its flag set to false.
        /// </summary>
        public Gen2Cmd00HandshakeSend Ping(int address)
        {
            return new Gen2Cmd00HandshakeSend((byte)address, false);
        }

        /// <summary>
        /// From here on the address is passed as an int without a cast; any range handling is left
        /// to the message constructors.
        /// </summary>
        public Gen2Cmd01StartDriveSend Cmd01StartDriveSend(int address)
        {
            return new Gen2Cmd01StartDriveSend(address);
        }

        public Gen2Cmd02StopDriveSend Cmd02StopDriveSend(int address)
        {
            return new Gen2Cmd02StopDriveSend(address);
        }

        public Gen2Cmd03ResetDriveSend Cmd03ResetDriveSend(int address)
        {
            return new Gen2Cmd03ResetDriveSend(address);
        }

        public Gen2Cmd04DefaultDriveSend Cmd04DefaultDriveSend(int address)
        {
            return new Gen2Cmd04DefaultDriveSend(address);
        }

        public Gen2Cmd05DriveStatusSend Cmd05DriveStatusSend(int address)
        {
            return new Gen2Cmd05DriveStatusSend(address);
        }

        public Gen2Cmd06DisplayInformationSend Cmd06DisplayInformationSend(int address)
        {
            return new Gen2Cmd06DisplayInformationSend(address);
        }

        /// <summary>
        /// The three index values are passed separately and in order; Cmd08 and Cmd09 add the value
        /// to write after them.
        /// </summary>
        public Gen2Cmd07ReadParameterValueSend Cmd07ReadParameterValueSend(int address, int index1, int index2,
            int index3)
        {
            return new Gen2Cmd07ReadParameterValueSend(address, index1, index2, index3);
        }

        public Gen2Cmd08WriteParameterValueSend Cmd08WriteParameterValueSend(int address, int index1, int index2,
            int index3, int parameterValueToWrite)
        {
            return new Gen2Cmd08WriteParameterValueSend(address, index1, index2, index3, parameterValueToWrite);
        }

        public Gen2Cmd09WriteParameterListSend Cmd09WriteParameterListSend(int address, int index1, int index2,
            int index3, int parameterValueToWrite)
        {
            return new Gen2Cmd09WriteParameterListSend(address, index1, index2, index3, parameterValueToWrite);
        }

        public Gen2Cmd0AWriteSpeedReferenceSend Cmd0AWriteSpeedReferenceSend(int address, int speedReference)
        {
            return new Gen2Cmd0AWriteSpeedReferenceSend(address, speedReference);
        }

        public Gen2Cmd0BDriveMessageDisplaySend Cmd0BDriveMessageDisplaySend(int address, byte displayIndex)
        {
            return new Gen2Cmd0BDriveMessageDisplaySend(address, displayIndex);
        }

        /// <summary>
        /// The data array is passed on as given, and nothing here checks its length or null.
        /// </summary>
        public Gen2Cmd0CRtcControlSend Cmd0CRtcControlSend(int address, int index, byte[] dataBytes)
        {
            return new Gen2Cmd0CRtcControlSend(address, index, dataBytes);
        }

        public Gen2Cmd0DSpecialFunctionControlSend Cmd0DSpecialFunctionControlSend(int address, int functionCode,
            int buttons)
        {
            return new Gen2Cmd0DSpecialFunctionControlSend(address, functionCode, buttons);
        }

        public Gen2Cmd0EStartWithoutTripSend Cmd0EStartWithoutTripSend(int address)
        {
            return new Gen2Cmd0EStartWithoutTripSend(address);
        }

        public Gen2Cmd0FGroupZeroDataReadSend Cmd0FGroupZeroDataReadSend(int address, int control, int index)
        {
            return new Gen2Cmd0FGroupZeroDataReadSend(address, control, index);
        }

        /// <summary>
        /// The E suffix in this method name and in those through 0x1F has no effect on the object
        /// built; each method constructs the matching 0x1? send class.
        /// </summary>
        public Gen2Cmd10RatingInfoMessageSend Cmd10RatingInfoMessageESend(int address)
        {
            return new Gen2Cmd10RatingInfoMessageSend(address);
        }

        public Gen2Cmd11StatusAndControlRegistersSend Cmd11StatusAndControlRegistersESend(int address)
        {
            return new Gen2Cmd11StatusAndControlRegistersSend(address);
        }

        public Gen2Cmd12DisplayValue1Send Cmd12DisplayValue1ESend(int address)
        {
            return new Gen2Cmd12DisplayValue1Send(address);
        }

        public Gen2Cmd13DisplayValue2Send Cmd13DisplayValue2ESend(int address)
        {
            return new Gen2Cmd13DisplayValue2Send(address);
        }

        public Gen2Cmd14DownloadSpeedRef1Send Cmd14DownloadSpeedRef1ESend(int address, int speedReference)
        {
            return new Gen2Cmd14DownloadSpeedRef1Send(address, speedReference);
        }

        public Gen2Cmd15DownloadSpeedRef2Send Cmd15DownloadSpeedRef2ESend(int address, int speedReference)
        {
            return new Gen2Cmd15DownloadSpeedRef2Send(address, speedReference);
        }

        public Gen2Cmd16DigitalPotFreezeSend Cmd16DigitalPotFreezeESend(int address)
        {
            return new Gen2Cmd16DigitalPotFreezeSend(address);
        }

        public Gen2Cmd17ParameterSetReadSend Cmd17ParameterSetReadESend(int address, int index)
        {
            return new Gen2Cmd17ParameterSetReadSend(address, index);
        }

        /// <summary>
        /// The parameter values array is forwarded as given, and its length is not checked here.
        /// </summary>
        public Gen2Cmd18ParameterSetWriteSend Cmd18ParameterSetWriteESend(int address, int index,
            int[] parameterValues)
        {
            return new Gen2Cmd18ParameterSetWriteSend(address, index, parameterValues);
        }

        public Gen2Cmd19FactoryDefaultDriveSend Cmd19FactoryDefaultESend(int address)
        {
            return new Gen2Cmd19FactoryDefaultDriveSend(address);
        }

        public Gen2Cmd1CGetParameterIndexSend Cmd1CGetParameterIndexESend(int address, int operation, int index1,
            int index2,
            int index3)
        {
            return new Gen2Cmd1CGetParameterIndexSend(address, operation, index1, index2, index3);
        }

        public Gen2Cmd1FDallatiaVssDxeExtSetSend Cmd1FDallatiaVssDxeExtSetESend(int address, int subCommandStatusRegister,
            int currentLimit,
            int ff1SpeedReference, int functionCode, int rampValue, int unitValue)
        {
            return new Gen2Cmd1FDallatiaVssDxeExtSetSend(address, subCommandStatusRegister, currentLimit,
                ff1SpeedReference, functionCode, rampValue, unitValue);
        }

        /// <summary>
        /// The P-suffixed methods from here to 0x2F mirror the E-suffixed ones above, building the
        /// 0x2? send classes.
        /// </summary>
        public Gen2Cmd20RatingInfoMessageSend Cmd20RatingInfoMessagePSend(int address)
        {
            return new Gen2Cmd20RatingInfoMessageSend(address);
        }

        public Gen2Cmd21StatusAndControlRegistersSend Cmd21StatusAndControlRegistersPSend(int address)
        {
            return new Gen2Cmd21StatusAndControlRegistersSend(address);
        }

        public Gen2Cmd23DisplayValueSend Cmd23DisplayValuePSend(int address)
        {
            return new Gen2Cmd23DisplayValueSend(address);
        }

        public Gen2Cmd24DownloadSpeedRef1Send Cmd24DownloadSpeedRef1PSend(int address, int speedReference)
        {
            return new Gen2Cmd24DownloadSpeedRef1Send(address, speedReference);
        }

        public Gen2Cmd25DownloadSpeedRef2Send Cmd25DownloadSpeedRef2PSend(int address, int speedReference)
        {
            return new Gen2Cmd25DownloadSpeedRef2Send(address, speedReference);
        }

        public Gen2Cmd26DigitalPotUpdateSend Cmd26DigitalPotUpdatePSend(int address)
        {
            return new Gen2Cmd26DigitalPotUpdateSend(address);
        }

        public Gen2Cmd27ParameterSetReadSend Cmd27ParameterSetReadPSend(int address, int index)
        {
            return new Gen2Cmd27ParameterSetReadSend(address, index);
        }

        public Gen2Cmd28ParameterSetWriteSend Cmd28ParameterSetWritePSend(int address, int index,
            int[] parameterValues)
        {
            return new Gen2Cmd28ParameterSetWriteSend(address, index, parameterValues);
        }

        public Gen2Cmd29ReadPlcSend Cmd29ReadPlcPSend(int address, int index)
        {
            return new Gen2Cmd29ReadPlcSend(address, index);
        }

        public Gen2Cmd2AWritePlcSend Cmd2AWritePlcPSend(int address, int index, byte[] dataBytes)
        {
            return new Gen2Cmd2AWritePlcSend(address, index, dataBytes);
        }

        public Gen2Cmd2BFactoryDefaultDriveSend Cmd2BFactoryDefaultPSend(int address)
        {
            return new Gen2Cmd2BFactoryDefaultDriveSend(address);
        }

        public Gen2Cmd2CGetParameterIndexSend Cmd2CGetParameterIndexPSend(int address, int operation, int index1,
            int index2,
            int index3)
        {
            return new Gen2Cmd2CGetParameterIndexSend(address, operation, index1, index2, index3);
        }

        /// <summary>
        /// The scope payload is passed through the interface type, so any IGen2Cmd2DSendData
        /// implementation can be supplied for the given subCommand.
        /// </summary>
        public Gen2Cmd2DScopeDataTransferSend Cmd2DScopeDataTransferPSend(int address, int subCommand,
            IGen2Cmd2DSendData scopeData)
        {
            return new Gen2Cmd2DScopeDataTransferSend(address, subCommand, scopeData);
        }

        public Gen2Cmd2EUserParameterInformationReadingSend Cmd2EUserParameterInformationReadingPSend(int address,
            int index1, int index2)
        {
            return new Gen2Cmd2EUserParameterInformationReadingSend(address, index1, index2);
        }

        public Gen2Cmd2FUserDisplayValueAndMessagePollingPlcSend Cmd2FUserDisplayValueAndMessagePollingPlcPSend(
            int address)
        {
            return new Gen2Cmd2FUserDisplayValueAndMessagePollingPlcSend(address);
        }

        /// <summary>
        /// Sends a caller-supplied string. The two flags pass on whether sync is supported and
        /// whether a checksum and carriage return are appended, instead of the factory fixing them.
        /// </summary>
        public Gen2CmdUnknownSend CmdUnknownSend(string msgToSend, bool isSyncSupported, bool addChecksumAndCr)
        {
            return new Gen2CmdUnknownSend(msgToSend, isSyncSupported, addChecksumAndCr);
        }

        /// <summary>
        /// The constructor receives a fixed 6 between the address and the new pin; callers cannot
        /// change that argument.
        /// </summary>
        public Gen2CmdD5SetBluetoothPinCodeSend CmdD5SetBluetoothPinCodeSend(int address, int newPin)
        {
            return new Gen2CmdD5SetBluetoothPinCodeSend(address, 6, newPin);
        }

        /// <summary>
        /// The Optistick-specific factories from here on take no drive address, and the E0–E2 reads
        /// take only an index.
        /// </summary>
        public Gen2CmdE0ReadE3Group0Send CmdE0ReadE3Group0Send(int index)
        {
            return new Gen2CmdE0ReadE3Group0Send(index);
        }

        public Gen2CmdE1ReadP2Group0Send CmdE1ReadP2Group0Send(int index)
        {
            return new Gen2CmdE1ReadP2Group0Send(index);
        }

        public Gen2CmdE2ReadEcoGroup0Send CmdE2ReadEcoGroup0Send(int index)
        {
            return new Gen2CmdE2ReadEcoGroup0Send(index);
        }

        /// <summary>
        /// The enum value is passed to the constructor as is, unlike CmdE9, which casts its
        /// sub-command to int first.
        /// </summary>
        public Gen2CmdE5OptistickBootloaderControlSend CmdE5OptistickBootloaderControlSend(
            OptistickSmartBootLoaderAction action)
        {
            return new Gen2CmdE5OptistickBootloaderControlSend(action);
        }

        public Gen2CmdE6BootLoaderConfigSend CmdE6BootLoaderConfigSend(int expectedSize, byte[] expectedSignatureBin,
            byte[] expectedSignatureAes)
        {
            return new Gen2CmdE6BootLoaderConfigSend(expectedSize, expectedSignatureBin, expectedSignatureAes);
        }

        /// <summary>
        /// Index and packet size are ushort, so each is limited to 0–65535 by the parameter type.
        /// </summary>
        public Gen2CmdE7DataCommandSend CmdE7DataCommandSend(ushort index, ushort packetSize, byte[] dataBytes)
        {
            return new Gen2CmdE7DataCommandSend(index, packetSize, dataBytes);
        }

        public Gen2CmdE8CommitSend CmdE8CommitSend()
        {
            return new Gen2CmdE8CommitSend();
        }

        /// <summary>
        /// The sub-command enum is cast to its integer value, and sendData defaults to null for
        /// sub-commands that carry no payload.
        /// </summary>
        public Gen2CmdE9OptistickSpecialCommandSend CmdE9OptistickSpecialCommandSend(
            CmdE9SubCommands subCommand,
            IGen2CmdE9SendData sendData = null)
        {
            return new Gen2CmdE9OptistickSpecialCommandSend((int)subCommand, sendData);
        }

        public Gen2CmdF0OptistickVersionInfoSend CmdF0OptistickVersionInfoSend()
        {
            return new Gen2CmdF0OptistickVersionInfoSend();
        }

        public Gen2CmdF1EParametersReadSend CmdF1EParametersReadSend(int index)
        {
            return new Gen2CmdF1EParametersReadSend(index);
        }

        public Gen2CmdF2EParametersWriteSend CmdF2EParametersWriteSend(int index, int[] parameterValues)
        {
            return new Gen2CmdF2EParametersWriteSend(index, parameterValues);
        }

        public Gen2CmdF3P2ParametersReadSend CmdF3P2ParametersReadSend(int index)
        {
            return new Gen2CmdF3P2ParametersReadSend(index);
        }

        public Gen2CmdF4P2ParametersWriteSend CmdF4P2ParametersWriteSend(int index, int[] parameterValues)
        {
            return new Gen2CmdF4P2ParametersWriteSend(index, parameterValues);
        }

        public Gen2CmdF5PlcReadSend CmdF5PlcReadSend(int index)
        {
            return new Gen2CmdF5PlcReadSend(index);
        }

        public Gen2CmdF6PlcWriteSend CmdF6PlcWriteSend(int index, byte[] dataBytes)
        {
            return new Gen2CmdF6PlcWriteSend(index, dataBytes);
        }

        public Gen2CmdF7DriveScanSend CmdF7DriveScanSend()
        {
            return new Gen2CmdF7DriveScanSend();
        }

        /// <summary>
        /// The name defaults to null, the usual case when isWriting is false and the name is only
        /// being read.
        /// </summary>
        public Gen2CmdF8OptistickNameSend CmdF8OptistickNameSend(bool isWriting, string name = null)
        {
            return new Gen2CmdF8OptistickNameSend(isWriting, name);
        }

        public Gen2CmdF9EcoParametersReadSend CmdF9EcoParametersReadSend(int index)
        {
            return new Gen2CmdF9EcoParametersReadSend(index);
        }

        public Gen2CmdFAEcoParametersWriteSend CmdFAEcoParametersWriteSend(int index, int[] parameterValues)
        {
            return new Gen2CmdFAEcoParametersWriteSend(index, parameterValues);
        }

        /// <summary>
        /// Returns 15 directly when the field at positions 1–2 reads 0xFF. Otherwise the record
        /// type comes from positions 9–10, and either read can throw OptibusInvalidCmdException.
        /// </summary>
        private static int GetRecordTypeIo(byte[] messageBytes)
        {
            int recordType;
            try
            {
                // The first read at positions 1–2 decides which field holds the record type; with
                // "FF" there, the second read at 9–10 is skipped.
                var index = OptibusUtilities.AsciiBytesToInt(new[] { messageBytes[1], messageBytes[2] }, 16);
                if (index != 0xFF)
                {
                    index = OptibusUtilities.AsciiBytesToInt(new[] { messageBytes[9], messageBytes[10] }, 16);
                }
                else
                {
                    // Forcing 0x0F routes the frame to the error case (15) in
                    // GetIoMessageFromRecordType, even when the frame is shorter than eleven
                    // bytes.
                    index = 0x0F;
                }

                recordType = index;
            }
            catch (Exception ex)
            {
                // A frame under three bytes, or a non-0xFF frame under eleven bytes, ends here
                // with the same exception as a bad hex character.
                throw new OptibusInvalidCmdException("Invalid command number", ex);
            }

            return recordType;
        }

        /// <summary>
        /// Maps an IO record type to its receive class. A record type without a case (3, 4, 6, 8,
        /// 10–14 or above 15) returns null rather than throwing.
        /// </summary>
        private OptibusMessageGen2Receive GetIoMessageFromRecordType(IReadOnlyCollection<byte> messageBytes,
            int recordType)
        {
            try
            {
                OptibusMessageGen2Receive recordMessage = null;
                switch (recordType)
                {
                    // Four record types share one file-message class, and that class is expected
                    // to tell them apart from the bytes it is given.
                    case 0: // File transfer and version confirm
                    case 1: // File transfer
                    case 5: // File transfer
                    case 7: // File transfer
                        recordMessage = new Gen2IoFileMessagesReceive(messageBytes);
                        break;

                    case 9: // Erase control
                        recordMessage = new Gen2MemoryEraseControlSendReceive(messageBytes);
                        break;

                    case 2: // Utility
                        recordMessage = new Gen2BootIdRecordIoReceive(messageBytes);
                        break;

                    // The error record is reshaped into a normal-operation frame so the same error
                    // class used for command 0xFF can parse it.
                    case 15: // Error
                        recordMessage = new Gen2CmdFFErrorReceive(ConvertProgMsgToError(messageBytes));
                        break;
                }

                return recordMessage;
            }
            catch
            {
                // A constructor failure is logged with the record type and then rethrown with
                // throw, which keeps the original exception and stack trace for the caller.
                BelsaBexCommunicationsLogger.LogError(
                    $"Gen 2 IO Response with ID: {recordType} was invalid");
                throw;
            }
        }

        /// <summary>
        /// Copies the bytes into a new list, so the caller's collection is not modified. Appending
        /// the terminator is needed because GetProgrammingMessage removed the carriage return
        /// earlier.
        /// </summary>
        private byte[] ConvertProgMsgToError(IEnumerable<byte> messageBytes)
        {
            var listBytes = new List<byte>();
            listBytes.AddRange(messageBytes);
            // 13 is the ASCII carriage return; it restores the terminator at the end of the copied
            // frame.
            listBytes.Add(13);
            // Overwriting the IO or power start flag with StartFlag0Receive makes the copy look
            // like a normal-operation frame. The list is never empty at this point, because the
            // terminator was just added.
            listBytes[0] = OptibusMessageGen2.StartFlag0Receive;

            return listBytes.ToArray();
        }

        public Gen2BootIdRecordIoSend Gen2ProgBootIdIo()
        {
            return new Gen2BootIdRecordIoSend();
        }

        public Gen2MemoryEraseControlSend Gen2MemoryEraseControl()
        {
            return new Gen2MemoryEraseControlSend();
        }

        /// <summary>
        /// The record type read here is thrown away. The call only makes a string that is too short
        /// or not hex-convertible throw OptibusInvalidCmdException before any send object is built.
        /// </summary>
        public OptibusMessageGen2Send GetIoProgrammingMessageFromString(string programmingMessageFromFile)
        {
            GetRecordTypeIo(Encoding.ASCII.GetBytes(programmingMessageFromFile));
            return new Gen2IoFileGen2IoMessagesSend(programmingMessageFromFile);
        }

        /// <summary>
        /// Reads a single character at position 1 with radix 16, so power record types range from 0
        /// to 15; for example, 'F' gives 15 and selects the error case.
        /// </summary>
        private static int GetRecordTypePower(byte[] messageBytes)
        {
            int recordType;
            try
            {
                recordType = OptibusUtilities.AsciiBytesToInt(new[] { messageBytes[1] }, 16);
            }
            catch (Exception ex)
            {
                throw new OptibusInvalidCmdException("Invalid command number", ex);
            }

            return recordType;
        }

        /// <summary>
        /// Maps a power record type to its receive class. Values without a case (2, 4, 6, 8–14)
        /// return null, as the IO switch does.
        /// </summary>
        private OptibusMessageGen2Receive GetPowerMessageFromRecordType(IReadOnlyCollection<byte> messageBytes,
            int recordType)
        {
            try
            {
                OptibusMessageGen2Receive recordMessage = null;
                switch (recordType)
                {
                    case 1: // Utility
                        recordMessage = new Gen2BootIdRecordPowerReceive(messageBytes);
                        break;

                    // Record types 0, 3 and 7 share one file-message class for power programming
                    // responses.
                    case 0: // File transfer
                    case 3: // File transfer
                    case 7: // File transfer
                        recordMessage = new Gen2PowerFileMessagesReceive(messageBytes);
                        break;

                    case 5: // Write HW, FAN_AND_IO, Serial number
                        recordMessage = new Gen2DeviceIdWriteReceive(messageBytes);
                        break;

                    // Same error conversion as the IO path: the start flag is replaced and a
                    // carriage return is appended before parsing.
                    case 15: // Error
                        recordMessage = new Gen2CmdFFErrorReceive(ConvertProgMsgToError(messageBytes));
                        break;
                }

                return recordMessage;
            }
            catch
            {
                // The message is logged and the exception rethrown unchanged, so callers see the
                // constructor's original error.
                BelsaBexCommunicationsLogger.LogError(
                    $"Gen 2 power Response with ID: {recordType} was invalid");
                throw;
            }
        }

        /// <summary>
        /// The flag is passed on as is, choosing whether the boot-id request asks for extra
        /// information.
        /// </summary>
        public Gen2BootIdRecordPowerSend Gen2ProgBootIdPower(bool askForExtraInfo)
        {
            return new Gen2BootIdRecordPowerSend(askForExtraInfo);
        }

        /// <summary>
        /// The two Gen2DeviceIdWriteSend factories differ in their fixed first argument: 12 here
        /// and 13 in the fan and IO variant.
        /// </summary>
        public Gen2DeviceIdWriteSend Gen2PowerSetHardwareId(int hardwareId)
        {
            return new Gen2DeviceIdWriteSend(12, hardwareId);
        }

        /// <summary>
        /// Packs two settings into one integer. Bit 8 carries the fan flag and the low eight bits
        /// carry the IO limit.
        /// </summary>
        public Gen2DeviceIdWriteSend Gen2PowerSetFanAndIoLimit(bool isFanAttached, int ioLimit)
        {
            // 0x100 is 256. With a fan attached and ioLimit 5, valueToSend ends as 0x105, which is
            // 261.
            int valueToSend = isFanAttached ? 0x100 : 0;
            // Masking keeps only the low byte of ioLimit, so 260 becomes 4 and -1 becomes 255. The
            // fan bit is never overwritten by the limit.
            valueToSend += ioLimit & 0xFF;

            return new Gen2DeviceIdWriteSend(13, valueToSend);
        }

        /// <summary>
        /// Both arguments default to 0 when the caller leaves them out.
        /// </summary>
        public Gen2EndOfFlashCommandPowerSend Gen2PowerWriteSerialNumberAndDriveRatingCode(ulong serialNumber = 0, int driveRatingCode = 0)
        {
            return new Gen2EndOfFlashCommandPowerSend(serialNumber, driveRatingCode);
        }

        /// <summary>
        /// Checks the string with the same two-position IO record-type read used by the IO variant
        /// and discards the result. The only effect is the OptibusInvalidCmdException thrown on a
        /// too-short or unconvertible string.
        /// </summary>
        public OptibusMessageGen2Send GetPowerProgrammingMessageFromString(string programmingMessageFromFile)
        {
            GetRecordTypeIo(Encoding.ASCII.GetBytes(programmingMessageFromFile));
            return new Gen2PowerFileMessagesSend(programmingMessageFromFile);
        }

        /// <summary>
        /// Three separate start flags count as normal operation; all three share the command-number
        /// dispatch in BuildOptibusMessage.
        /// </summary>
        private static bool IsMessageOptibusInNormalOperation(byte startFlag)
        {
            return startFlag == OptibusMessageGen2.StartFlag0Receive ||
                   startFlag == OptibusMessageGen2.StartFlag1Receive ||
                   startFlag == OptibusMessageGen2.StartFlag2Receive;
        }

        private static bool IsOptistickMsg(byte startFlag)
        {
            return startFlag == OptibusMessageGen2.StartFlagOptistickReceive;
        }

        private static bool IsIo(byte startFlag)
        {
            return startFlag == OptibusMessageGen2.StartFlagIoReceive;
        }

        private static bool IsPower(byte startFlag)
        {
            return startFlag == OptibusMessageGen2.StartFlagPowerReceive;
        }

        /// <summary>
        /// Groups the IO and power flags that send a frame down the record-type path.
        /// </summary>
        private static bool IsMessageProgrammingResponse(byte startFlag)
        {
            return IsIo(startFlag) || IsPower(startFlag);
        }

        /// <summary>
        /// Returns true exactly for the five start flags that make BuildOptibusMessage take one of
        /// its two branches. A caller can therefore test the first byte before building, knowing
        /// that a false result means BuildOptibusMessage would return null.
        /// </summary>
        public static bool IsMessageGeneration2(byte startFlag)
        {
            return IsMessageProgrammingResponse(startFlag) || IsMessageOptibusInNormalOperation(startFlag) ||
                   IsOptistickMsg(startFlag);
        }
    }
}
