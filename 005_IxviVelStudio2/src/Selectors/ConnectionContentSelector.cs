/*
 * Chooses a WPF data template for a ConnectionType value: USB and RS-485 share the wired template,
 * Bluetooth, Bluetooth LE and FTDI share the Bluetooth template, and Ethernet gets its own. Any
 * item that is not a ConnectionType goes to the base selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.ControlAndMonitor;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Enums;
using IxviVelStudio2.Project;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Selectors
{
    public class ConnectionContentSelector : DataTemplateSelector
    {
        public DataTemplate? WiredTemplate { get; set; }

        public DataTemplate? EthernetTemplate { get; set; }
        public DataTemplate? BluetoothTemplate { get; set; }


        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Only ConnectionType items are mapped here. An enum value not listed in the switch
            // throws ArgumentOutOfRangeException instead of returning null.
            if (item is ConnectionType connectionType)
            {
                return connectionType switch
                {
                    ConnectionType.Usb => WiredTemplate,
                    ConnectionType.Rs485 => WiredTemplate,
                    ConnectionType.Bluetooth => BluetoothTemplate,
                    ConnectionType.BluetoothLe => BluetoothTemplate,
                    ConnectionType.Ftdi => BluetoothTemplate,
                    ConnectionType.Ethernet => EthernetTemplate,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            return base.SelectTemplate(item, container);
        }
    }
}
