/*
 * Carries the new OptistickSmartStatus value to handlers of a status-change event; the value is
 * fixed at construction.
 */
using System;

namespace BelsaBex.Communications
{
    public class OptistickSmartStatusChangedEventArgs : EventArgs
    {
        public OptistickSmartStatusChangedEventArgs (OptistickSmartStatus newStatus)
        {
            NewStatus = newStatus;
        }

        public OptistickSmartStatus NewStatus { get; }
    }
}
