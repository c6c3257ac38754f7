/*
 * Carries the online mode a device changed to, fixed when the event is made.
 */
using System;

namespace BelsaBex.Ots.Devices
{
    public class OnlineModeChangedEventArgs : EventArgs
    {
        public OnlineModeChangedEventArgs(OnlineMode status)
        {
            Status = status;
        }

        public OnlineMode Status { get; }
    }
}
