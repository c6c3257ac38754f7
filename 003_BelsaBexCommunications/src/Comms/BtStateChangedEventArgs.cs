/*
 * Event payload carrying a BluetoothState, whose State only this assembly can set.
 */
using System;

namespace BelsaBex.Communications.Comms
{
    public class BtStateChangedEventArgs : EventArgs
    {
        public BluetoothState State { get; internal set; } 

        public BtStateChangedEventArgs(): base()
        {
        }
    }
}
