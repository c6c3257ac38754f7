/*
 * Turns the hex text of a BLE chip update file into raw byte messages, then sends one message at a
 * time to the chip and checks the chip's reply. WriteBleUpdateToBleChip picks an expected reply
 * length from the message type and opcode and wraps the bytes in an ASCII frame when
 * isOptistickSmart is set. It sends through the shared CommsConnection, splits the reply into its
 * Data and Event packets, and fails on any nonzero status. Each array returned by
 * CreateMessageBytesFromFileContents is a valid input for one WriteBleUpdateToBleChip call.
 */
using System.Text;

using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Helpers.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;

namespace BelsaBex.Communications.Option.Generation_2;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

// Unsupported stuff for right now
#pragma warning disable 1591

internal class BluetoothChipUpdater
{
    /// <summary>
    /// Connection that every request from this updater goes through; it is set once in the
    /// constructor and never replaced.
    /// </summary>
    private CommsConnection CommsConnection { get; }

    internal BluetoothChipUpdater(CommsConnection commsConnection)
    {
        CommsConnection = commsConnection;
    }
    
    /// <summary>
    /// Each data entry's Value is a hex string, and each pair of digits becomes one byte, so "12AB"
    /// gives {0x12, 0xAB}. There is one array per entry, in file order. An odd-length string makes
    /// Substring throw on the last single digit, and non-hex characters make Convert.ToInt32 throw.
    /// </summary>
    internal byte[][] CreateMessageBytesFromFileContents(BleChipUpdateFile bleUpdateFile)
    {
        // The params are the actual hex bytes from the file
        // hex chars to bytes

        var params1 = bleUpdateFile.data.Select(bleChipUpdateFileDataMsg => bleChipUpdateFileDataMsg.Value).ToList();

        List<byte[]> messageByteArrays = new List<byte[]>();

        foreach (string param1 in params1)
        {
            List<byte> bytes = new List<byte>();
            for (int index = 0, length = param1.Length; index < length; index += 2)
            {
                // Two hex digits parse to 0..255, so the byte cast below never truncates.
                int hexBytesAsInt = Convert.ToInt32(param1.Substring(index, 2), 16);
                bytes.Add((byte)hexBytesAsInt);
            }

            messageByteArrays.Add(bytes.ToArray());
        }

        return messageByteArrays.ToArray();
    }

    /// <summary>
    /// Returns true only when every packet in the reply is split out and reports a zero status. It
    /// returns false on an unsupported message id, an unknown event code or a nonzero error.
    /// Exceptions from the request, or from reading past the end of a short reply, are rethrown to
    /// the caller.
    /// </summary>
    internal async Task<bool> WriteBleUpdateToBleChip(byte[] dataBytes, bool isOptistickSmart, CancellationToken token)
    {
        // Fallback length, used when the id or opcode matches none of the cases below.
        int responseLength = 100;

        byte messageId = dataBytes[0];
        // An undefined first byte skips the length lookup, keeps the fallback, and the message is
        // still sent. A defined id other than Command or Data returns false without sending
        // anything.
        if (Enum.IsDefined(typeof(BleChipMessageIds), messageId))
        {
            BleChipMessageIds idsType = (BleChipMessageIds)messageId;
            if (idsType == BleChipMessageIds.Command)
            {
                // Command opcodes are little-endian in bytes 1 and 2; for example, bytes[1]=0x34
                // and bytes[2]=0x12 give 0x1234. Opcodes that are not listed keep the fallback
                // length.
                int opCode = (dataBytes[2] << 8) + dataBytes[1];

                if (Enum.IsDefined(typeof(HciCommandOpCodes), opCode))
                {
                    HciCommandOpCodes hciCommandOpCode = (HciCommandOpCodes)opCode;
                    switch (hciCommandOpCode)
                    {
                        case HciCommandOpCodes.CreateConnection:
                            responseLength = 21;
                            break;
                        case HciCommandOpCodes.Disconnect:
                            responseLength = 14;
                            break;
                        case HciCommandOpCodes.ReadBufferSize:
                            responseLength = 15;
                            break;
                    }
                }
            }
            else if (idsType == BleChipMessageIds.Data)
            {
                // In Data messages the opcode sits little-endian at bytes 5 and 6, after the
                // packet header.
                int opCode = (dataBytes[6] << 8) + dataBytes[5];
                if (Enum.IsDefined(typeof(HciIsdapFlashCommandOpCodes), opCode))
                {
                    HciIsdapFlashCommandOpCodes hciIsdapFlashCommandOpCodes = (HciIsdapFlashCommandOpCodes)opCode;
                    switch (hciIsdapFlashCommandOpCodes)
                    {
                        case HciIsdapFlashCommandOpCodes.LockAndUnLock:
                            responseLength = 19;
                            break;
                        case HciIsdapFlashCommandOpCodes.WriteMemory:
                            responseLength = 19;
                            break;
                        case HciIsdapFlashCommandOpCodes.WriteContinue:
                            responseLength = 19;
                            break;
                        case HciIsdapFlashCommandOpCodes.EraseMemory:
                            responseLength = 27;
                            break;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        // The ASCII prefix and suffix are added after the length lookup, and responseLength is not
        // changed for the wrapper.
        if (isOptistickSmart)
        {
            List<byte> messageList = new List<byte>();

            var optiStickPrefix = Encoding.ASCII.GetBytes("<BLE_D");
            messageList.AddRange(optiStickPrefix);
            messageList.AddRange(dataBytes);
            var optiStickSuffix = Encoding.ASCII.GetBytes("BLE>\r");
            messageList.AddRange(optiStickSuffix);
            dataBytes = messageList.ToArray();
        }

        try
        {
            var response = await CommsConnection.Request<BleChipReceive>(new BleChipSend(dataBytes, responseLength), token).ConfigureAwait(false);
            if (response == null) throw new UnknownResponseException("Invalid response");

            byte[] bleMessageResponse = response.MessageBytes.ToArray();
            bool done;
            var responseMessageArray = new List<byte[]>();

            // Put the separate messages into separate arrays
            int bytesSoFarIndex = 0;
            // Walks the reply packet by packet. Each pass reads the type byte at the current
            // offset and advances by that packet's full length until the offset reaches or passes
            // the end. An empty reply fails on the first index with IndexOutOfRangeException.
            do
            {
                try
                {
                    byte commandByte = bleMessageResponse[bytesSoFarIndex];
                    if (Enum.IsDefined(typeof(BleChipMessageIds), commandByte))
                    {
                        BleChipMessageIds idsType = (BleChipMessageIds)commandByte;
                        if (idsType == BleChipMessageIds.Data)
                        {
                            // The Data payload length is a little-endian 16-bit value at offsets
                            // 3..4, plus 5 header bytes; for example, 0x06 0x00 gives an 11-byte
                            // packet.
                            int lengthOfMessage = (bleMessageResponse[bytesSoFarIndex + 4] << 8) + bleMessageResponse[bytesSoFarIndex + 3] + 5;
                            byte[] tmpByteHolder = new byte[lengthOfMessage];
                            // If the declared length runs past the end of the reply, Array.Copy
                            // throws instead of returning a partial packet.
                            Array.Copy(bleMessageResponse, bytesSoFarIndex, tmpByteHolder, 0, tmpByteHolder.Length);
                            responseMessageArray.Add(tmpByteHolder);
                            bytesSoFarIndex += lengthOfMessage;
                        }
                        else if (idsType == BleChipMessageIds.Event)
                        {
                            // The Event length is one byte at offset 2, plus 3 header bytes; a
                            // length byte of 4 gives a 7-byte packet.
                            int lengthOfMessage = bleMessageResponse[bytesSoFarIndex + 2] + 3;
                            byte[] tmpByteHolder = new byte[lengthOfMessage];
                            Array.Copy(bleMessageResponse, bytesSoFarIndex, tmpByteHolder, 0, tmpByteHolder.Length);

                            responseMessageArray.Add(tmpByteHolder);
                            bytesSoFarIndex += lengthOfMessage;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    done = bytesSoFarIndex >= bleMessageResponse.Length;
                }
                catch
                {
                    throw;
                }
            } while (done == false);

            // Validate messages

            foreach (var responseMessageFromChip in responseMessageArray)
            {
                // Splitting already rejected every other type, so only Data and Event packets
                // reach this switch.
                var type = (BleChipMessageIds)responseMessageFromChip[0];
                switch (type)
                {
                    case BleChipMessageIds.Data:
                        // The Data status is a little-endian 16-bit value at offsets 9..10; any
                        // nonzero value fails the whole write.
                        int dataResponseErrorCode = (responseMessageFromChip[10] << 8) + responseMessageFromChip[9];
                        if (dataResponseErrorCode != 0) return false;
                        break;
                    case BleChipMessageIds.Event:
                        byte eventType = responseMessageFromChip[1];
                        if (!Enum.IsDefined(typeof(BleChipEventCodes), eventType)) return false;
                        var cmdEvent = (BleChipEventCodes)eventType;
                        byte errorCode;
                        // Where the status byte sits depends on the event code.
                        // NumberOfCompletedPackets carries no status and counts as success, and
                        // any other defined event code fails.
                        switch (cmdEvent)
                        {
                            case BleChipEventCodes.ConnectionComplete:
                            case BleChipEventCodes.DisconnectionComplete:
                            case BleChipEventCodes.CommandStatus:
                                errorCode = responseMessageFromChip[3];
                                break;
                            case BleChipEventCodes.ReadBuffer:
                                errorCode = responseMessageFromChip[6];
                                break;
                            case BleChipEventCodes.NumberOfCompletedPackets:
                                errorCode = 0;
                                break;
                            default:
                                return false;
                        }

                        if (errorCode != 0) return false;
                        break;
                }
            }

            return true;
        }
        catch
        {
            throw;
        }
    }
}
