using System.Net.Sockets;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

namespace BelsaBex.Communications
{
    /// <summary>
    /// Bluetooth Classic link that reuses the serial transport; only the start flag of outgoing
    /// gen2 messages differs from a plain serial connection.
    /// </summary>
    internal class BluetoothClassicConnection : SerialConnection
    {
        public BluetoothClassicConnection(ConnectionSettings settings)
            : base(settings)
        {
            // Marked active on construction, before any traffic, so IsActive reports true as soon
            // as the object exists.
            this.ConnectionActive = true;
            // Fixed to gen2, so this link never reports gen3 support.
            this.SupportedGeneration = Enums.Generation.Two;
        }

        /// <summary>
        /// returns the message with a start flag added. This will only be called for gen1 and gen2
        /// messages as gen3 messages (i.e. modbus messages) don't have anything like a start flag
        /// </summary>
        /// <param name="msgToSend"></param>
        /// <returns></returns>
        protected override Messages.OptibusAscii.OptibusMessageAscii AddStartFlag(Messages.OptibusAscii.OptibusMessageAscii msgToSend)
        {
            // Change the start flag for a gen2 optistick 2 since that supports multi-point comms
            // so the start flag should be set to 0x07 since its bluetooth and it will show the address
            if (msgToSend is OptibusMessageGen2 && msgToSend.MessageBytes[0] == OptibusMessageGen2.StartFlag2Send)
            {
                // The first byte is overwritten in place, so the caller's message object itself
                // carries the new flag after the call.
                msgToSend.MessageBytes[0] = OptibusMessageGen2.StartFlag0ShowAddressSend;
            }

            return msgToSend;
        }
    }
}
