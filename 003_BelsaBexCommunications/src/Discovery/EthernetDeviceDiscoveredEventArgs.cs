using System;

namespace BelsaBex.Communications.Discovery;

/// <summary>
/// Class that holds Message received when discovery is sent to ethernet broadcast
/// </summary>
public class EthernetDeviceDiscoveredEventArgs : EventArgs
{
    /// <summary>
    /// Holds Discovered Ethernet device information
    /// </summary>
    public EthernetDeviceInfo EthernetDiscoveredDevice { get; }

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="device">Discovered device</param>
    public EthernetDeviceDiscoveredEventArgs(EthernetDeviceInfo device)
    {
        // Holds the device as given, so every handler of the event sees the same instance.
        EthernetDiscoveredDevice = device;
    }
}
