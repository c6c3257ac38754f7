using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications;
using IxviVelStudio2.Resources.Strings;
using System.ComponentModel.DataAnnotations;

namespace IxviVelStudio2.Models
{
	public partial class ScanSettings : ObservableValidator
	{
		/// <summary> Bluetooth is selected. </summary>
		/// <remarks> Default = false. </remarks>
		[ObservableProperty]
		private bool _isBluetoothSelected;

		/// <summary> Ethernet is selected. </summary>
		/// <remarks> Default = false. </remarks>
		[ObservableProperty]
		private bool _isEthernetSelected;

		/// <summary> Wired is selected. </summary>
		/// <remarks> Default = false. </remarks>
		[ObservableProperty]
		private bool _isWiredSelected;

		/// <summary> Search for Legacy Drives Only toggle. </summary>
		/// <remarks> Default = false, disabled by default. </remarks>
		[ObservableProperty]
		private bool _searchForLegacy;

		/// <summary> The selected end point. </summary>
		/// <remarks> Default = the "All" end point. </remarks>
		[ObservableProperty]
		private string _selectedEndPoint;

		/// <summary> Selected variable serial port. </summary>
		/// <remarks> Default = the "All" dummy port. </remarks>
		[ObservableProperty]
		private SerialPortInformation? _selectedSerialPort;

		/// <summary> Selected Baud Rate. </summary>
		/// <remarks> Default = the "All" baud rates string. </remarks>
		[ObservableProperty]
		private string _selectedBaudRateString;

		//Return value of parsed int32 baud rate passed from string. 
		public int SelectedBaudRate
		{
			// Any text that is not a number, including the "All" baud rate string, reads back as
			// -1.
			get
			{
				if (int.TryParse(SelectedBaudRateString, out int results))
				{
					return results;
				}
				else
				{
					return -1;
				}
			}
			set
			{
				// Writing a number replaces the text form, so the "All" choice is lost once a
				// value is set.
				SelectedBaudRateString = value.ToString();
			}
		}

		//Is All Selected
		[ObservableProperty]
		private bool _isAllSelected = true;

		//Is Range Limited.
		[ObservableProperty]
		private bool _isRangeLimited = true;

		/// <summary> Maximum address to include in the range limit. </summary>
		[ObservableProperty]
		[Range(minimum: 1, maximum: 247)]
		private int _maxAddress = 8;

		/// <summary>
		/// Listed from the fastest rate down to the slowest.
		/// </summary>
		public readonly int[] AvailableBaudRates = [115200, 57600, 38400, 19200, 9600];

		[ObservableProperty]
		private string _settingsString = "";

		public ScanSettings()
		{
			// The constructor assigns through the generated properties, so the change hooks run;
			// OnSelectedSerialPortChanged already builds the summary here, which stays empty until
			// then.
			SelectedSerialPort = DummyPort;
			SelectedEndPoint = DummyEndPoint;
			SelectedBaudRateString = DummyBaudRate;
		}

		/// <summary> Gets the dummy serial port for representing "All". </summary>
		/// <value> The dummy port. </value>
		public SerialPortInformation DummyPort
		{
			// Each read builds a new instance, so comparing two reads by reference does not match.
			get =>
				new("", AppStrings.AllPorts, SerialPortType.FilterAllPorts);
		}

		/// <summary> Gets the dummy baud rate string representing "All". </summary>
		/// <value> The dummy baud rate. </value>
		public string DummyBaudRate
		{
			get => AppStrings.AllBaudRates;
		}

		/// <summary> Gets the dummy TCP/IP end point string representing "All". </summary>
		/// <value> The dummy ip. </value>
		public string DummyEndPoint
		{
			get => AppStrings.All;
		}

		/// <summary> Builds the summary string of the current scan settings. </summary>
		public void GenerateSettingString()
		{
			var settingSet = new System.Text.StringBuilder();

			// If no link flag is set, the summary starts with the separator alone.
			if (IsAllSelected)
			{
				settingSet.Append(AppStrings.AllNetworks);
			}
			else if (IsWiredSelected)
			{
				settingSet.Append(AppStrings.Wired);
			}
			else if (IsEthernetSelected)
			{
				settingSet.Append(AppStrings.Ethernet);
			}
			else if (IsBluetoothSelected)
			{
				settingSet.Append(AppStrings.Bluetooth);
			}

			settingSet.Append(", ");

			// The port segment only appears for wired or all; Ethernet and Bluetooth leave an
			// empty slot between the two separators.
			if (IsWiredSelected || IsAllSelected)
			{
				if (SelectedSerialPort != null)
				{
					// A port with an empty connection string, such as DummyPort, is shown by its
					// friendly name instead.
					var setting = !string.IsNullOrEmpty(SelectedSerialPort?.ConnectionString) ? SelectedSerialPort?.ConnectionString : SelectedSerialPort?.FriendlyName;
					settingSet.Append(setting);
				}
			}

			settingSet.Append(", ");

			// With a limit of 8 this appends the range label followed by 8.
			var rangeString = IsRangeLimited ? $"{AppStrings.RangeLimit} {MaxAddress}" : AppStrings.NoRangeLimit;
			settingSet.Append(rangeString);

			SettingsString = settingSet.ToString();
		}

		/// <summary>
		/// Called when [is all selected changed].
		/// </summary>
		/// <param name="value">If true [value].</param>
		partial void OnIsAllSelectedChanged(bool value)
		{
			// Clearing the other link flags is what keeps the choices mutually exclusive; each of
			// those setters runs its own hook, and false leaves the rest alone.
			if (value)
			{
				IsWiredSelected = false;
				IsBluetoothSelected = false;
				IsEthernetSelected = false;
			}

			GenerateSettingString();
		}

		/// <summary>
		/// Called when [is bluetooth selected changed].
		/// </summary>
		/// <param name="value">If true [value].</param>
		partial void OnIsBluetoothSelectedChanged(bool value)
		{
			if (value)
			{
				IsAllSelected = false;
				IsWiredSelected = false;
				IsEthernetSelected = false;
			}

			GenerateSettingString();
		}

		/// <summary>
		/// Called when [is ethernet selected changed].
		/// </summary>
		/// <param name="value">If true [value].</param>
		partial void OnIsEthernetSelectedChanged(bool value)
		{
			if (value)
			{
				IsAllSelected = false;
				IsWiredSelected = false;
				IsBluetoothSelected = false;
			}

			GenerateSettingString();
		}

		/// <summary>
		/// Only a few settings rebuild the summary; changing the end point, baud rate or legacy
		/// toggle leaves it unchanged.
		/// </summary>
		partial void OnIsRangeLimitedChanged(bool value)
		{
			GenerateSettingString();
		}

		/// <summary>
		/// Called when [is wired selected changed].
		/// </summary>
		/// <param name="value">If true [value].</param>
		partial void OnIsWiredSelectedChanged(bool value)
		{
			if (value)
			{
				IsAllSelected = false;
				IsBluetoothSelected = false;
				IsEthernetSelected = false;
			}

			GenerateSettingString();
		}

		partial void OnMaxAddressChanged(int value)
		{
			GenerateSettingString();
		}

		/// <summary>
		/// Called when [selected serial port changed].
		/// </summary>
		/// <param name="value">The value.</param>
		partial void OnSelectedSerialPortChanged(SerialPortInformation? value)
		{
			GenerateSettingString();
		}
	}
}
