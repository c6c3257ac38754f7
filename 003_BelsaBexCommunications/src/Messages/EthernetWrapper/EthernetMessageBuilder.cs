using BelsaBex.Communications.Messages.EthernetWrapper.Commands;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;

namespace BelsaBex.Communications.Messages.EthernetWrapper
{
    /// <summary>
    /// Used to build an <see cref="OptibusEthernetReceive"/> object from a received data stream including building and sending messages
    /// </summary>
    internal class EthernetMessageBuilder
    {
        /// <summary>
        /// Builds an <see cref="OptibusEthernetReceive"/> object from the received bytes
        /// </summary>
        /// <param name="messageBytes">The received data stream received</param>
        /// <param name="status">The result of the message verification process</param>
        /// <param name="unProcessedBytes">Any remaining bytes</param>
        /// <returns>The built message, or null if no message could be built</returns>
        public OptibusEthernetReceive BuildEthernetMessage(byte[] messageBytes, out EthernetBuilderStatus status, out byte[] unProcessedBytes)
        {
            // Only the first frame is parsed. Any later frames come back in unProcessedBytes for
            // the caller to pass in again. Bytes before the first protocol identifier are in
            // neither output and are dropped.
            var validBytesStatus = VerifyEthernetMessage(messageBytes, out var validMessageBytes, out unProcessedBytes);

            // With either status no frame can be parsed now, so null is returned with that status.
            if (validBytesStatus is EthernetBuilderStatus.NoValidMessage or EthernetBuilderStatus.MessageNotFinished)
            {
                status = validBytesStatus;
                return null;
            }

            if (validMessageBytes == null)
            {
                /*Unlikely to come here, it will error out in the verification above*/
                status = validBytesStatus;
                return null;
            }

            /*Now we can try to get the messageType and messageId*/
            validBytesStatus = GetMessageInfoFromBytes(validMessageBytes, out var msgType, out var msgId);
            // Fewer than 16 bytes cannot hold a full header plus a length byte, so no message is
            // built yet.
            if (validBytesStatus == EthernetBuilderStatus.MessageNotFinished)
            {
                status = validBytesStatus;
                return null;
            }

            OptibusEthernetReceive ethMsg = null;
            // Parsers throw on malformed or unexpected frames. Any exception becomes
            // NoValidMessage with a null result instead of escaping to the caller.
            try
            {
                ethMsg = GetOptibusEthernetReceive(msgId, msgType, validMessageBytes);
                if (ethMsg == null)
                {
                    validBytesStatus = EthernetBuilderStatus.NoValidMessage;
                }
            }
            catch
            {
                validBytesStatus = EthernetBuilderStatus.NoValidMessage;
            }

            /*if Ack has a status of not zoro then return a status of AckError*/
            if (ethMsg is AckReceive ackMsg && ackMsg.Status != 0)
            {
                // A non-zero ack status replaces the earlier status, even
                // OneValidMessageNeedToDecodeAgain. Callers must therefore still check
                // unProcessedBytes when they get AckError.
                validBytesStatus = EthernetBuilderStatus.AckError;
            }

            status = validBytesStatus;
            return ethMsg;
        }

        /// <summary>
        /// Maps id and type to a parser. Where a reply can be either a response or a plain ack, the
        /// Acknowledgement type selects AckReceive. KeepAlive, Connect and Disconnect always parse
        /// as acks, and ConfigureDriveDataSession always uses its own parser.
        /// </summary>
        private static OptibusEthernetReceive GetOptibusEthernetReceive(MessageIdentifiers msgId,
            MessageType msgType, byte[] validMessageBytes)
        {
            OptibusEthernetReceive ethMsg = null;
            switch (msgId)
            {
                case MessageIdentifiers.Discovery:
                    if (msgType != MessageType.Acknowledgement)
                    {
                        ethMsg = new Cmd0001DiscoveryReceive(validMessageBytes);
                    }
                    else
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }

                    break;
                case MessageIdentifiers.KeepAlive:
                    ethMsg = new Cmd0002KeepAliveReceive(validMessageBytes);
                    break;
                case MessageIdentifiers.OpenSession:
                    if (msgType != MessageType.Acknowledgement)
                    {
                        ethMsg = new Cmd0003OpenSessionReceive(validMessageBytes);
                    }
                    else
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }

                    break;
                case MessageIdentifiers.Connect:
                    ethMsg = new Cmd0004ConnectReceive(validMessageBytes);
                    break;
                case MessageIdentifiers.Disconnect:
                    ethMsg = new Cmd0005DisconnectReceive(validMessageBytes);
                    break;
                case MessageIdentifiers.ExtendedDiscovery:
                    if (msgType != MessageType.Acknowledgement)
                    {
                        ethMsg = new Cmd0006ExtendedDiscoveryReceive(validMessageBytes);
                    }
                    else
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }

                    break;
                case MessageIdentifiers.ConfigureDriveDataSession:
                    ethMsg = new Cmd0101ConfigDriveDataSessionReceive(validMessageBytes);
                    break;
                case MessageIdentifiers.DrivePacketData:
                    if (msgType != MessageType.Acknowledgement)
                    {
                        ethMsg = new Cmd0102DriveDataPacketReceive(validMessageBytes);
                    }
                    else
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }

                    break;
                case MessageIdentifiers.DriveDataSessionStatus:
                    if (msgType != MessageType.Acknowledgement)
                    {
                        ethMsg = new Cmd0103DriveDataSessionStatusReceive(validMessageBytes);
                    }
                    else
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }

                    break;
                case MessageIdentifiers.DrivePacketDataModbus:
                    if (msgType != MessageType.Acknowledgement)
                    {
                        ethMsg = new Cmd0104DriveDataPacketModbusReceive(validMessageBytes);
                    }
                    else
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }
                    break;
                default:
                    // Unknown ids, including Invalid from an undefined id value, produce a message
                    // only for acknowledgements; otherwise the result is null.
                    if (msgType == MessageType.Acknowledgement)
                    {
                        ethMsg = new AckReceive(validMessageBytes);
                    }

                    break;
            }

            return ethMsg;
        }

        #region "Message Builders"

        /// <summary>
        /// Builds a Discovery command
        /// </summary>
        /// <param name="ipAddress">The IP address for the module to reply to</param>
        /// <param name="replyPort">The port number for the module to reply to</param>
        /// <returns>A Discovery command object</returns>
        public Cmd0001DiscoverySend Discovery(string ipAddress, ushort replyPort)
        {
            return new Cmd0001DiscoverySend(ipAddress, replyPort);
        }

        /// <summary>
        /// Builds a Keep Alive command
        /// </summary>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session. The handle is obtained
        /// from the Optibus Session Opened message</param>
        /// <returns>A Keep Alive command object</returns>
        public Cmd0002KeepAliveSend KeepAlive(uint sessionHandle)
        {
            return new Cmd0002KeepAliveSend(sessionHandle);
        }

        /// <summary>
        /// Builds an Open Session command
        /// </summary>
        public Cmd0003OpenSessionSend OpenSession(ushort messageTimeOut, ushort sessionTimeout, string uniqueIdentifier)
        {
            return new Cmd0003OpenSessionSend(messageTimeOut, sessionTimeout, uniqueIdentifier, SoftwareId.IxviVelPro);
        }

        /// <summary>
        /// Builds a Connect command
        /// </summary>
        public Cmd0004ConnectSend Connect(uint sessionHandle)
        {
            return new Cmd0004ConnectSend(sessionHandle);
        }

        /// <summary>
        /// Builds a Session Disconnect command
        /// </summary>
        /// <param name="sessionHandle">The session handle to disconnect</param>
        public Cmd0005DisconnectSend Disconnect(uint sessionHandle)
        {
            return new Cmd0005DisconnectSend(sessionHandle);
        }

        /// <summary>
        /// Builds a ExtendedDiscoveryMessage command
        /// </summary>
        public Cmd0006ExtendedDiscoverySend ExtendedDiscoveryMessage(string ipAddress, int replyPort)
        {
            return new Cmd0006ExtendedDiscoverySend(ipAddress, replyPort);
        }

        /// <summary>
        /// Builds a ExtendedDiscoveryMessage command for a session
        /// </summary>
        public Cmd0006ExtendedDiscoverySend ExtendedDiscoveryMessage(uint sessionHandle, string ipAddress, int replyPort)
        {
            return new Cmd0006ExtendedDiscoverySend(sessionHandle, ipAddress, replyPort);
        }

        /// <summary>
        /// Builds a command to Configure a Drive data session
        /// </summary>
        /// <remarks>Does not support MBP/CAN Drive Data Sessions</remarks>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session. The handle is obtained
        /// from the Optibus Session Opened message</param>
        /// <param name="optibusTimeOut">The length of time in milliseconds that the Optibus stack at the sender of this
        /// message should wait for detail sub packets to exchange before timing out the exchange</param>
        /// <param name="ethernetLowWaterThreshold">The Ethernet buffer size in bytes before a send will be initiated from the Ethernet Tx Buffer</param>
        /// <param name="ethernetMaxDelay">The maximum time between sending a Drive Data packet</param>
        public Cmd0101ConfigDriveDataSessionSend ConfigureDriveDataSession(uint sessionHandle, ushort optibusTimeOut, ushort ethernetLowWaterThreshold, ushort ethernetMaxDelay)
        {
            return new Cmd0101ConfigDriveDataSessionSend(sessionHandle, optibusTimeOut, ethernetLowWaterThreshold, ethernetMaxDelay);
        }

        /// <summary>
        /// Builds a command to Send an Optibus message to a Drive
        /// </summary>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session. The handle id obtained
        /// from the Optibus Session Opened message</param>
        /// <param name="bufferSize">The size of the buffer specified in the Drive Data Session Configuration message</param>
        /// <param name="optibusMessageToSend">The ASCII Optibus packet that needs to be sent to the Drive</param>
        /// <param name="sequenceNumber">The sequence number of the Optibus Ethernet packet being sent</param>
        /// <remarks>Does not support configuration of MBP/CAN Drive Data Sessions</remarks>
        public Cmd0102DriveDataPacketSend SendOptibusMessageToDrive(uint sessionHandle, uint bufferSize, OptibusMessageAscii optibusMessageToSend, ref ushort sequenceNumber)
        {
            return new Cmd0102DriveDataPacketSend(sessionHandle, bufferSize, optibusMessageToSend, ref sequenceNumber);
        }
        public Cmd0102DriveDataPacketSend SendOptibusMessageToDrive(uint sessionHandle, uint bufferSize, OptibusMessageAscii[] optibusMessagesToSend, ref ushort sequenceNumber)
        {
            return new Cmd0102DriveDataPacketSend(sessionHandle, bufferSize, optibusMessagesToSend, ref sequenceNumber);
        }

        public Cmd0103DriveDataSessionStatusSend DriveDataSessionStatus(uint sessionHandle)
        {
            return new Cmd0103DriveDataSessionStatusSend(sessionHandle);
        }

        /// <summary>
        /// Builds a command to Send a Modbus message to a Drive
        /// </summary>
        public Cmd0104DriveDataPacketModbusSend SendModbusMessageToDrive(uint sessionHandle, uint bufferSize, ModbusMessageSend msgToSend, ref ushort sequenceNumber)
        {
            return new Cmd0104DriveDataPacketModbusSend(sessionHandle, bufferSize, msgToSend, ref sequenceNumber);
        }
        #endregion

        #region "Message Verification Functions"

        /// <summary>
        /// Given a stream of bytes the format is verified against known Ethernet message formats
        /// </summary>
        /// <param name="messageBytes">The stream of bytes to verify</param>
        /// <param name="validMessageBytes">The bytes that have been succesfully verified</param>
        /// <param name="remainingBytes">The bytes that have not yet been verified</param>
        /// <returns>An <see cref="EthernetBuilderStatus" /> indicating the status of the verification</returns>
        public EthernetBuilderStatus VerifyEthernetMessage(byte[] messageBytes, out byte[] validMessageBytes, out byte[] remainingBytes)
        {
            // Both outputs start null. remainingBytes stays null unless a second frame follows the
            // first.
            validMessageBytes = null;
            remainingBytes = null;

            /*Lets validate the params*/
            if (messageBytes == null || messageBytes.Length == 0)
            {
                return EthernetBuilderStatus.NoValidMessage;
            }

            /*Search for our matches in the message bytes (we could have several)*/
            var indexes = SearchForMatches(messageBytes, OptibusEthernet.ProtocolIdentifierBytes);

            /*if no matches then return false*/
            if (indexes.Length == 0)
            {
                return EthernetBuilderStatus.NoValidMessage;
            }

            int validMessageLength;
            EthernetBuilderStatus retValue;

            // Frames are separated only by the next protocol identifier, not by the length field.
            // Matches at 0 and 40 in a 100-byte buffer give a 40-byte frame and 60 remaining bytes
            // that start with the next identifier.
            if (indexes.Length > 1) //We have more than one
            {
                /*Pass it back minus the bytes we are about to use*/
                validMessageLength = indexes[1] - indexes[0];
                remainingBytes = new byte[messageBytes.Length - indexes[1]];
                Array.Copy(messageBytes, indexes[1], remainingBytes, 0, messageBytes.Length - indexes[1]);
                retValue = EthernetBuilderStatus.OneValidMessageNeedToDecodeAgain;
            }
            else
            {
                /*Only the one the rest is valid*/
                validMessageLength = messageBytes.Length - indexes[0];
                // With a single match, the frame runs to the end of the buffer. A frame cut short
                // is still reported as OneValidMessage here, and completeness is judged later by
                // the parsers.
                retValue = EthernetBuilderStatus.OneValidMessage;
            }

            /*But we copy out the main block anyway*/
            validMessageBytes = new byte[validMessageLength];
            Array.Copy(messageBytes, indexes[0], validMessageBytes, 0, validMessageLength);
            return retValue;
        }

        /// <summary>
        /// Given the message type and message id bytes of the building message the function verifies that it is a valid
        /// header
        /// </summary>
        /// <param name="messageBytes">A byte array conataining the message Type and Id</param>
        /// <param name="messageType">The message type if we have a valid one</param>
        /// <param name="messageId">The message Id if we have a valid one</param>
        /// <returns>An <see cref="EthernetBuilderStatus" /> indicating the status of the verification</returns>
        private EthernetBuilderStatus GetMessageInfoFromBytes(IReadOnlyList<byte> messageBytes, out MessageType messageType, out MessageIdentifiers messageId)
        {
            // Returned when the header is too short: Standard type and Invalid id.
            messageType = MessageType.Standard;
            messageId = MessageIdentifiers.Invalid;

            /*the message bytes needs to be at least 16 in size.*/
            /*Anything less and its not fully built with a complete header*/
            if (messageBytes.Count < 16)
            {
                // 16 is the 15 header bytes (8 identifier, 4 session handle, 1 type, 2 id) plus at
                // least one length byte.
                return EthernetBuilderStatus.MessageNotFinished;
            }

            try
            {
                // The type is at offset 12 and the id at offsets 13 and 14, big-endian, so bytes
                // 0x01 0x02 give id 258. An id not defined in MessageIdentifiers leaves Invalid.
                messageType = (MessageType)messageBytes[12];
                var id = (ushort)((messageBytes[13] << 8) + messageBytes[14]);
                if (Enum.IsDefined(typeof(MessageIdentifiers), id))
                {
                    messageId = (MessageIdentifiers)id;
                }
                return EthernetBuilderStatus.OneValidMessage;
            }
            catch
            {
                return EthernetBuilderStatus.NoValidMessage;
            }
        }

        /// <summary>
        /// Given a pattern to match in the array of bytes return the indexes where we have a match
        /// </summary>
        /// <param name="messageBytes">The stream of bytes to search</param>
        /// <param name="patternToMatch">The entire pattern we are matching to find</param>
        /// <returns>An array of all the indexes where we have found a pattern match</returns>
        private int[] SearchForMatches(IReadOnlyList<byte> messageBytes, IReadOnlyList<byte> patternToMatch)
        {
            var indexes = new List<int>();
            // This is the last start position where the whole pattern still fits. A 20-byte buffer
            // and an 8-byte pattern give starts 0 to 12; a buffer shorter than the pattern gives
            // no starts.
            var maxSearchLength = messageBytes.Count - patternToMatch.Count + 1;

            for (var index = 0; index < maxSearchLength; index++)
            {
                if (!IsPatternMatchAtPosition(messageBytes, patternToMatch, index))
                {
                    continue;
                }

                // Every matching start is recorded, including one that falls inside an earlier
                // match.
                indexes.Add(index);
            }

            return indexes.ToArray();
        }

        /// <summary>
        /// Returns TRUE of FALSE depending on whether the matching pattern is found in the array of bytes
        /// </summary>
        /// <param name="messageBytes">The stream of bytes to search</param>
        /// <param name="patternToMatch">The entire pattern we are matching to find</param>
        /// <param name="position">The position in the stream of bytes to start check at</param>
        /// <returns>TRUE is we have a match or FALSE if not</returns>
        private bool IsPatternMatchAtPosition(IReadOnlyList<byte> messageBytes, IReadOnlyList<byte> patternToMatch, int position)
        {
            /*quicker to do these in reverse*/
            if (messageBytes[position] != patternToMatch[0])
            {
                return false;
            }

            // Index 0 is already checked, so the loop compares from the last byte down to index 1
            // and stops at the first mismatch. A count of 0 means every byte matched. For a
            // one-byte pattern the loop is skipped and the first-byte test decides.
            var count = patternToMatch.Count - 1;
            while (count >= 1 && position + count <= messageBytes.Count && messageBytes[position + count] == patternToMatch[count])
            {
                count--;
            }

            return count == 0;
        }
        #endregion
    }
}
