/*
 * Picks the header template for a group in a grouped drive-connection list by inspecting the
 * CollectionViewGroup's Name. A ConnectionAddress name maps by its connection type. Option objects
 * (an Ethernet module, Bluetooth LE information or an OptiStick legacy device) map to their own
 * templates. A drive view maps by its connection address when it has one, and otherwise by its
 * drive source. ResolveDriveConnectionTemplate handles the addressed-drive case, and anything left
 * unmatched falls back to the base selector.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.ControlAndMonitor;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Enums;
using IxviVelStudio2.Project;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Selectors
{
    public class DriveConnectionHeaderSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template property may stay null, and returning null from SelectTemplate leaves that
        /// group header without a chosen template.
        /// </summary>
        public DataTemplate? Usb
        {
            get;
            
            set;
        }
        
        public DataTemplate? Rs485 { get; set; }
        public DataTemplate? EthernetModule { get; set; }

        
        public DataTemplate? BluetoothLe { get; set; }

        public DataTemplate? Bluetooth
        {
            get;
            
            set;
        }
        
        public DataTemplate? OptiStickLegacy
        {
            get;
            
            set;
        }

        public DataTemplate? File
        {
            get;
            set;

        }


       
        public DataTemplate? Virtual { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if(item is CollectionViewGroup groupItem)
            {
                // ConnectionAddress groups map by Type. Types not listed here, such as Ethernet
                // and BluetoothLe, fall through to the base selector.
                if (groupItem.Name is ConnectionAddress connectionAddress)
                {
                    return connectionAddress.Type switch
                    {
                        ConnectionType.Usb => Usb,
                        ConnectionType.Rs485 => Rs485,
                        ConnectionType.Bluetooth => Bluetooth,
                        ConnectionType.Ftdi => throw new NotImplementedException(),
                        _ => base.SelectTemplate(item, container)
                    };
                }

                // These checks run in order, so a name that is a ConnectionAddress never reaches
                // them. The full type names are needed because this selector has properties with
                // the same names as these option classes.
                if (groupItem.Name is BelsaBex.Ots.Devices.EthernetModule)
                {
                    return EthernetModule;
                }

                if (groupItem.Name is BluetoothLeInformation)
                {
                    return BluetoothLe;
                }
                
                
                if (groupItem.Name is BelsaBex.Ots.Devices.OptiStickLegacy)
                {
                    return OptiStickLegacy;
                }

                if (groupItem.Name is IDriveView driveViewItem)
                {
                    // An addressed drive is resolved by connection type first, so DriveSource only
                    // decides for drives without a ConnectionAddress.
                    if(driveViewItem.Drive.ConnectionAddress is not null)
                    {
                        return ResolveDriveConnectionTemplate(driveViewItem);
                    }
                   

                    // For OfflineUsb, and for any source not listed, the switch exits and the
                    // method ends in the base selector.
                    switch (driveViewItem.Drive.DriveSource)
                    {
                        case DriveSource.OfflineUsb:
                            if (Debugger.IsAttached) Debugger.Break();
                            break;
                        case DriveSource.Virtual:
                            return Virtual;
                        case DriveSource.OptiStickLegacy:
                            return OptiStickLegacy;
                        case DriveSource.File:
                            return File;
                    }
                }
            }
            

            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// Called only after ConnectionAddress was checked as non-null, which is why Value is read
        /// with the null-forgiving operator. For Bluetooth and Bluetooth LE, a drive whose
        /// ConnectionOption is an OptiStick legacy device gets the OptiStick header instead of the
        /// plain Bluetooth one. An unknown type throws ArgumentOutOfRangeException.
        /// </summary>
        private  DataTemplate? ResolveDriveConnectionTemplate(IDriveView driveViewItem)
        {
            switch (driveViewItem.Drive.ConnectionAddress!.Value.Type)
            {
                case ConnectionType.Usb:
                    return Usb;

                case ConnectionType.Rs485:
                    return Rs485;

                case ConnectionType.Bluetooth:
                    if (driveViewItem.Drive.ConnectionOption is BelsaBex.Ots.Devices.OptiStickLegacy)
                    {
                        return OptiStickLegacy;
                    }
                    if (Debugger.IsAttached) Debugger.Break();
                    return Bluetooth;

                case ConnectionType.BluetoothLe:
                    if (driveViewItem.Drive.ConnectionOption is BelsaBex.Ots.Devices.OptiStickLegacy)
                    {
                        return OptiStickLegacy;
                    }
                    if (Debugger.IsAttached) Debugger.Break();
                    return BluetoothLe;

                case ConnectionType.Ftdi:
                    throw new NotImplementedException();

                case ConnectionType.Ethernet:
                    return EthernetModule;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
