/*
 * Updates an Ethernet module's firmware over a separate connection opened just for the transfer.
 * Update checks its arguments and finds exactly one device at the module address. It then requires
 * credentials if the device asks for them and matches the firmware XML against the device's
 * hardware version, fieldbus name, SVN and version. Only then does it connect and transfer two
 * streams in order: a generated text config describing the image, then the base64-decoded image.
 * ControlLedsAndButtons instead sends an E9 command over the Option's own connection.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware;
using BelsaBex.Communications.Helpers;
using BelsaBex.Communications.Helpers.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.Enums;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Communications.Option.Generation_2;

// Unsupported stuff for right now
#pragma warning disable 1591

public class EthernetOption : Option
{
    private readonly OptibusMessageGen2Factory OptibusMessageFactory = new OptibusMessageGen2Factory();

    public EthernetOption(CommsConnection connection) : base(connection)
    {
    }

    /// <summary>
    /// Exceptions come in this order: ArgumentNullException for the path, then ArgumentException
    /// for either IP, then ProgrammingException CannotFindDevice when zero or several devices
    /// answer. After that come AuthenticationException, then FileAndDeviceDoNotMatch, then
    /// LostConnectionException if the new connection is not Ethernet. No transfer starts until all
    /// checks pass.
    /// </summary>
    public async Task Update(IProgress<ProgressModel> progress, string firmwareFilePath, string userName, string password, string clientIpAddress, string ipaddressOfModule, CancellationToken token)
    {
        if (string.IsNullOrEmpty(firmwareFilePath))
        {
            throw new ArgumentNullException(nameof(firmwareFilePath));
        }

        if (EthernetConnection.IsIpAddressValid(ipaddressOfModule, out _) == false ||
            EthernetConnection.IsIpAddressValid(clientIpAddress, out _) == false)
        {
            throw new ArgumentException("IP addresses are not valid");
        }

        var discoverer = new CommsDeviceDiscoverer();
        var searchResults = await discoverer.SearchForEthernetDevices(clientIpAddress, token, ipaddressOfModule).ConfigureAwait(false);
        // Reuses the search result when it is already an array, so it is not enumerated again.
        var foundDevices = searchResults as EthernetDeviceInfo[] ?? searchResults.ToArray();

        if (foundDevices.Length != 1)
        {
            throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);
        }

        var deviceToUpdate = foundDevices[0];

        // Does the device need username and password to update?
        if (deviceToUpdate.RequiresUserNameAndPasswordToUpdate)
        {
            // Credentials are only checked for presence here; their values go to both transfers
            // unchanged.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(userName))
                throw new AuthenticationException("Username or password is incorrect");
        }

        var ethernetFirmwareFile = FileHelper.OpenOts1Xml<FLASH>(firmwareFilePath);
        if (IsFirmwareFileAMatch(ethernetFirmwareFile, deviceToUpdate) == false)
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
        }

        // This is a new connection addressed by client and module IP, separate from the connection
        // this Option was built with.
        var ethernetDevice = new CommsConnection(new ConnectionSettings
        {
            Address = new ConnectionAddress(clientIpAddress, ipaddressOfModule)
        });

        await ethernetDevice.Start().ConfigureAwait(false);
        var ethernetConnection = ethernetDevice.Connection as EthernetConnection;
        if (ethernetConnection == null) throw new LostConnectionException("Could not establish connection");

        // The config stream must go before the image stream. Neither transfer call is awaited.
        CreateConfigAndSend(progress, ethernetConnection, ethernetFirmwareFile, userName, password);

        // The file's Value holds the image as base64; malformed text throws FormatException before
        // the image transfer starts.
        var memoryStream = new MemoryStream(Convert.FromBase64String(ethernetFirmwareFile.Value));
        ethernetConnection.TransferDataStream(memoryStream, "FW_FileName.aes", progress, userName, password);
    }

    /// <summary>
    /// Writes key=value lines separated by "\n" and ends with "EOF", with no trailing delimiter.
    /// The whole stream is handed to the transfer inside the using blocks, and both are disposed
    /// afterwards.
    /// </summary>
    private void CreateConfigAndSend(IProgress<ProgressModel> progress, EthernetConnection ethernetConnection, FLASH ethernetFirmwareFile, string userName, string password)
    {
        using (var configStream = new MemoryStream())
        {
            using (var writer = new StreamWriter(configStream))
            {
                const string delim = "\n";
                // Placeholder {1} is the value and {0} the delimiter, so this writes "type=APP\n".
                writer.Write("type={1}{0}", delim, "APP");

                // Size is stored as hex in the file and written as decimal; "1A00" becomes
                // size=6656.
                int size = Convert.ToInt32(ethernetFirmwareFile.Size, 16);

                writer.Write("size={1}{0}", delim, size);
                writer.Write("key={1}{0}", delim, 0);
                writer.Write("signatureA={1}{0}", delim, ethernetFirmwareFile.SigA);
                writer.Write("signatureB={1}{0}", delim, ethernetFirmwareFile.SigB);
                string appVersionAsString = ethernetFirmwareFile.APP_Version;
                string fieldbusTypeAsString = ethernetFirmwareFile.type;
                writer.Write("HW_Version={1}{0}", delim, ethernetFirmwareFile.HW_Version);
                writer.Write("PBL_Version={1}{0}", delim, ethernetFirmwareFile.PBL_Version);
                writer.Write("APP_Version={1}{0}", delim, appVersionAsString);
                writer.Write("LANChip={1}{0}", delim, ethernetFirmwareFile.LAN_Type);
                writer.Write("Protocol={1}{0}", delim, fieldbusTypeAsString);
                writer.Write("EOF");
                // Flush moves the buffered text into the stream, and Seek rewinds it so the
                // transfer reads from the first byte.
                writer.Flush();
                configStream.Seek(0, SeekOrigin.Begin);
                ethernetConnection.TransferDataStream(configStream, "FW_FileName.cfg", progress, userName, password);
            }
        }
    }

    /// <summary>
    /// HW_Version is parsed as hex and must equal HardwareVersion ("1F" must match 31), and type
    /// must equal FieldbusName exactly. APP_Version is split on spaces into a decimal version
    /// (token 0) and an SVN (token 2); "2.10 x 345" gives 2.10 and 345. Fewer than three tokens or
    /// unparsable numbers throw instead of returning false. The version is compared only when the
    /// device's SVN is 0.
    /// </summary>
    private bool IsFirmwareFileAMatch(FLASH ethernetFirmwareFile, EthernetDeviceInfo deviceToUpdate)
    {
        if (string.IsNullOrEmpty(ethernetFirmwareFile.HW_Version)) return false;
        if (int.TryParse(ethernetFirmwareFile.HW_Version, NumberStyles.HexNumber, new CultureInfo("en"), out int hw) == false) return false;
        if (hw != deviceToUpdate.HardwareVersion) return false;

        if (string.IsNullOrEmpty(ethernetFirmwareFile.type) || ethernetFirmwareFile.type != deviceToUpdate.FieldbusName) return false;

        var versionAndSvnSplit = ethernetFirmwareFile.APP_Version.Split(' ');
        decimal version = decimal.Parse(versionAndSvnSplit[0], NumberStyles.Any, new CultureInfo("en"));

        // SVN check
        int svn = int.Parse(versionAndSvnSplit[2]);
        // A device SVN higher than the file's is rejected; an equal or lower SVN passes.
        if (deviceToUpdate.Svn > svn) return false;

        // Version check
        if (deviceToUpdate.Svn == 0 && deviceToUpdate.Version > version) return false;

        return true;
    }
    /// <summary>
    /// Each bool maps to TurnOn or TurnOff, but the assignment follows the code rather than the
    /// names: ErrorRed drives Button1Action, CommYellow drives Button1LedAction, and so on through
    /// NsRed to Button2LedSide. Button 3 and all three Bluetooth LEDs are left at NoEffect. The
    /// command is sent without a cancellation token.
    /// </summary>
    internal Task ControlLedsAndButtons(
        bool takeControl,
        bool ErrorRed,
        bool CommYellow,
        bool MsGreen,
        bool MsRed,
        bool NsGreen,
        bool NsRed)
    {
        byte ConvertBoolToByte(bool value) => value == false ? (byte)Gen2CmdE9SpecialFeaturesCommandRelayActions.TurnOff : (byte)Gen2CmdE9SpecialFeaturesCommandRelayActions.TurnOn;
        var ledAndButtonDataClass = new Gen2CmdE901LedAndButtonControl
        {
            ControlState = takeControl == true
                ? (byte)Gen2CmdE9SpecialFeaturesCommandLedAndButtonControlValues.Take
                : (byte)Gen2CmdE9SpecialFeaturesCommandLedAndButtonControlValues.Release,
            Button1Action = ConvertBoolToByte(ErrorRed),
            Button1LedAction = ConvertBoolToByte(CommYellow),
            Button1LedSide = ConvertBoolToByte(MsGreen),
            Button2Action = ConvertBoolToByte(MsRed),
            Button2LedAction = ConvertBoolToByte(NsGreen),
            Button2LedSide = ConvertBoolToByte(NsRed),
            Button3Action = (byte)Gen2CmdE915Button3Actions.NoEffect,
            Button3LedAction = (byte)Gen2CmdE915Button3LedActions.NoEffect,
            Button3LedSide = (byte)Gen2CmdE915Button3LedSideActions.NoEffect,
            BluetoothLed1 = (byte)Gen2CmdE9SpecialFeaturesCommandLedAndButtonControlBluetoothLed1.NoEffect,
            BluetoothLed2 = (byte)Gen2CmdE9SpecialFeaturesCommandLedAndButtonControlBluetoothLed2.NoEffect,
            BluetoothLed3 = (byte)Gen2CmdE9SpecialFeaturesCommandLedAndButtonControlBluetoothLed3.NoEffect
        };

        var message = OptibusMessageFactory.CmdE9OptistickSpecialCommandSend(CmdE9SubCommands.LedAndButtonControl, ledAndButtonDataClass);
        return SendOptibusMessage<Gen2CmdE9OptistickSpecialCommandReceive>(message, CancellationToken.None);
    }
}
