using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Opens the Optibus session
    /// </summary>
    sealed class Cmd0003OpenSessionSend : OptibusEthernetSend
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0003OpenSessionSend"/> class
        /// </summary>
        /// <param name="messageTimeOut">The length of time in milliseconds that the Optibus stack at the sender of this message should wait for
        /// detail subpackets to arrive before timing out the message. A value of zero indicates that the default timeout
        /// of the Optibus stack at the receiver shall be used. INT16U</param>
        /// <param name="sessionTimeout">The length of time in 10ths of second that the Optibus session can exist without any activity,
        /// after which the Optibus session will be closed. A value of zero will prevent the Optibus session from
        /// timing out. INT16U</param>
        /// <param name="uniqueIdentifier">UniqueId to identify the session, This variable is the responsibility of the networking tool
        /// to allocate such that a software instance id sent to the product always results in a unique ID.
        /// If a reply is received then on this session the Unique Identifier that was passed can be confirmed.
        /// A null terminated ASCII string</param>
        /// <param name="connectionType">Identifier for software connecting</param>
        public Cmd0003OpenSessionSend(ushort messageTimeOut, ushort sessionTimeout, string uniqueIdentifier, SoftwareId connectionType = SoftwareId.IxviVelPro) :
                base(0, MessageType.Request, MessageIdentifiers.OpenSession)
        {
            /*Length should be minumum 1*/
            if (string.IsNullOrEmpty(uniqueIdentifier) || uniqueIdentifier.Length < 1)
            {
                // A null or empty identifier is rejected before anything is written.
                throw new ArgumentException(message: "String is too short", paramName: nameof(uniqueIdentifier));
            }

            /*String is too long, trim it down*/
            if (uniqueIdentifier.Length >= 32)
            {
                // Identifiers of 32 characters or more are cut to exactly 32. A 40-character
                // string keeps its first 32, and a 32-character string passes unchanged.
                uniqueIdentifier = uniqueIdentifier.Substring(0, 32);
            }

            // Body order is message timeout, session timeout, software id, then identifier. The
            // size prefix goes in front only once the serialised body length is known.
            using var writer = new BigEndianBinaryWriter();
            writer.Write(messageTimeOut);
            writer.Write(sessionTimeout);
            writer.WriteEnum(connectionType);
            writer.WriteStringWithVariableLength(uniqueIdentifier);
            var messageBytes = writer.Serialise();

            Writer.WriteVariableLength(messageBytes.Length);
            Writer.Write(messageBytes);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}
