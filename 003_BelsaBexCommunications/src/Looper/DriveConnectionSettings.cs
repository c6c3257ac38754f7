/*
 * Pairs connection settings with a device address; ToString prints the settings' address and the
 * device address.
 */
using BelsaBex.Communications;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Looper
{
    internal record DriveConnectionSettings(ConnectionSettings Settings, DeviceAddress Address)
    {
        public override string ToString()
        {
            return $"{Settings.Address} with adr {Address}";
        }
    }
}
