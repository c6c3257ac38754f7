/*
 * Describes one available serial port by connection string, display name and port type, with an
 * extra string dictionary for further properties.
 */
#nullable enable
using System.Collections.Generic;

namespace BelsaBex.Communications
{
    public struct SerialPortInformation
    {
        public SerialPortInformation(string connectionString, string friendlyName, SerialPortType portType)
        {
            // The constructor always creates an empty dictionary, but
            // default(SerialPortInformation) leaves Properties null.
            this.Properties = [];
            this.ConnectionString = connectionString;
            this.FriendlyName = friendlyName;
            this.PortType = portType;
        }
        public string ConnectionString { get; }
        public string FriendlyName { get; }
        public SerialPortType PortType { get; }
        public Dictionary<string, string> Properties { get; }
    }
}
