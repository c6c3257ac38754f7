/*
 * Carries a device's new link address, or null when it has none, to the handlers of a link change.
 */
using System;
using BelsaBex.Communications;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A device's link has changed.
    /// </summary>
    public class CommunicationsAddressEventArgs : EventArgs
    {
        public CommunicationsAddressEventArgs(ConnectionAddress? address)
        {
            Address = address;
        }

        public ConnectionAddress? Address { get; }
    }
}
