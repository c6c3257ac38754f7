/*
 * Keeps an in-memory list of device connections that the constructor loads from an XML file and
 * that is written back only when Save is called. AddToCollection either refreshes the
 * LastConnected time of a matching entry or appends the new one. RemoveIfNotSeenForDays prunes
 * entries by that timestamp, all in UTC. Load and save failures are logged and swallowed, so a
 * missing or corrupt file starts an empty history.
 */
namespace IxviVelStudio2.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using BelsaBex.FileUtilities;
    using Microsoft.Extensions.Logging;
    using IxviVelStudio2.Models;
    using static BelsaBex.Logging.LogFactoryManager;

    public class ConnectionHistoryServiceService : IConnectionHistoryService
    {

        private readonly string _historyPath;

        private readonly XmlDataProcessor _xmlDataProcessor = new XmlDataProcessor();

        private readonly List<DeviceConnection> _devices = new List<DeviceConnection>();


        private static readonly ILogger Log = CreateLogger("ConnectionHistoryServiceService");

        public ConnectionHistoryServiceService(string historyPath)
        {
            if (string.IsNullOrWhiteSpace(historyPath))
            {
                throw new ArgumentException("History path cannot be null or empty.", nameof(historyPath));
            }

            _historyPath = historyPath;
            try
            {
                if (File.Exists(_historyPath))
                {
                    string xmlContent = File.ReadAllText(_historyPath);
                    var history = _xmlDataProcessor.DeserialiseXmlData<DeviceFoundHistory>(xmlContent);
                    // The list is replaced only after deserialisation succeeds, so any exception
                    // leaves the empty list from the field initialiser.
                    _devices = new List<DeviceConnection>(history.Devices);
                }
            } 
            catch (Exception e)
            {
                Log.LogError(e, "Failed to get history");
            }
        }

        public void Save()
        {
            try
            {
                DeviceFoundHistory history = new DeviceFoundHistory();
                // The history object shares the live list, so serialising it writes the current
                // entries without copying them.
                history.Devices = _devices;

                byte[] xmlData = _xmlDataProcessor.SerializeXmlData(history, false);
                // WriteAllBytes replaces the whole file on each save.
                File.WriteAllBytes(_historyPath, xmlData);
            }
            catch (Exception e)
            {
                Log.LogError(e, "Failed to save history");
            }
        }

        public void Clear()
        {
            _devices.Clear();
        }

        public void RemoveIfNotSeenForDays(TimeSpan days)
        {
            // The cutoff is now minus the span. For example, with a 30-day span, an entry last
            // connected 31 days ago is removed and one from 29 days ago stays.
            _devices.RemoveAll(d => d.LastConnected < (DateTime.UtcNow - days));
        }

        public void AddToCollection(DeviceConnection device) {
            foreach (var savedDevice in Devices)
            {
                // A match needs the same SlaveId and the same transport details. The first match
                // is updated in place and the passed device is not added.
                if (savedDevice.SlaveId == device.SlaveId && AreTheseTheSameDevice(device, savedDevice)) {
                    savedDevice.LastConnected = DateTime.UtcNow;
                    return;
                }
            }

            device.LastConnected = DateTime.UtcNow;
            _devices.Add(device);
        }

        public IReadOnlyCollection<DeviceConnection> Devices => _devices;
        /// <summary>
        /// Chooses the comparison by the runtime type of device, taking the first case that fits.
        /// Serial and Bluetooth entries compare port and baud rate, and Ethernet entries compare
        /// peer and client IP. A saved entry of a different type, or a type with no case, yields
        /// false.
        /// </summary>
        private static bool AreTheseTheSameDevice(DeviceConnection device, DeviceConnection savedDevice)
        {
            var sameDevice = false;

            switch (device)
            {
                case SerialConnection serialConnection:
                    if (savedDevice is SerialConnection savedSerialDevice
                        && savedSerialDevice.SerialPort == serialConnection.SerialPort
                        && savedSerialDevice.BaudRate == serialConnection.BaudRate)
                    {
                        sameDevice = true;
                    }

                    break;
                case EthernetConnection ethernetConnection:
                    if (savedDevice is EthernetConnection savedEthernetDevice
                        && savedEthernetDevice.PeerIp == ethernetConnection.PeerIp
                        && savedEthernetDevice.ClientIp == ethernetConnection.ClientIp)
                    {
                        sameDevice = true;
                    }

                    break;
                case BleConnection:
                    if (savedDevice is BleConnection)
                    {
                        throw new NotImplementedException("Comparison logic for BleConnection is not implemented yet.");
                    }

                    break;
                case BtConnection btConnection:
                    if (savedDevice is BtConnection savedBtDevice
                        && savedBtDevice.SerialPort == btConnection.SerialPort
                        && savedBtDevice.BaudRate == btConnection.BaudRate)
                    {
                        sameDevice = true;
                    }

                    break;
            }
            return sameDevice;
        }

    }
}
