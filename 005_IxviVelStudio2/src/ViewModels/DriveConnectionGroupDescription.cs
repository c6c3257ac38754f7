/*
 * Supplies the group key for a grouped list of discovered drives, so drives sharing a physical
 * link appear together. The key depends on the connection type. Serial and FTDI drives use the
 * connection address. Ethernet and Bluetooth drives prefer their module option, Bluetooth then
 * falling back to its info. Analog drives prefer a stick option, then the address. Unlisted types
 * use the type name. Anything else gets the empty-string group.
 */
using System.Globalization;
using System.Windows.Controls;
using BelsaBex.Ots.Devices;
using BelsaBex.Communications.Enums;
using IxviVelStudio2.Project;
using BelsaBex.Ots.Services;
using BelsaBex.Communications;

namespace IxviVelStudio2.ViewModels
{
	public sealed class DriveConnectionGroupDescription : System.ComponentModel.GroupDescription
	{
		public override object GroupNameFromItem(object item, int level, CultureInfo culture)
		{
			DiscoveredDriveListItemViewModel discoveredDriveListItemViewModel = item as DiscoveredDriveListItemViewModel;
			if (discoveredDriveListItemViewModel != null && discoveredDriveListItemViewModel.Launcher != null)
			{
				IDrive drive = discoveredDriveListItemViewModel.Launcher.Drive;
				// This assumes the drive has a connection address, because .Value on an empty
				// nullable throws.
				switch (drive.ConnectionAddress.Value.Type)
				{
				case ConnectionType.Serial:
				case ConnectionType.FTDI:
					return drive.ConnectionAddress.Value;
				case ConnectionType.EthernetAdapter:
				{
					// Drives returning the same module object compare equal as group names and so
					// share one group.
					EthernetModule ethernetModule = drive.GetOptionByType(OptionType.Ethernet) as EthernetModule;
					if (ethernetModule != null)
					{
						return ethernetModule;
					}
					// If there is no Ethernet module, control leaves the switch and the item falls
					// into the empty-string group.
					break;
				}
				case ConnectionType.BluetoothClassic:
				case ConnectionType.BluetoothLE:
				{
					// Both Bluetooth types look up the BluetoothClassic option.
					OptiStickLegacy opstick = drive.GetOptionByType(OptionType.BluetoothClassic) as OptiStickLegacy;
					if (opstick != null)
					{
						return opstick;
					}
					return drive.ConnectionAddress.Value.BluetoothInfo;
				}
				case ConnectionType.Analog:
				{
					OptiStickLegacy opstick = drive.GetOptionByType(OptionType.Analog) as OptiStickLegacy;
					if (opstick != null)
					{
						return opstick;
					}
					return drive.ConnectionAddress.Value;
				}
				default:
					// Types without their own case are grouped by the enum value's name.
					return drive.ConnectionAddress.Value.Type.ToString();
				}
			}
			return "";
		}
	}
}
