using System;

namespace BelsaBex.Communications.Comms
{
    /// <summary>
    /// Event args for achieving serial port information on event cycling
    /// </summary>
    public class UsbSerialEventArgs : EventArgs
    {           
        /// <summary>
        /// Gets or Sets the serial port info property. <see cref="SerialPortInformation"/>
        /// </summary>
        public SerialPortInformation SerialPortInfo { get; set; }       
    }
}
