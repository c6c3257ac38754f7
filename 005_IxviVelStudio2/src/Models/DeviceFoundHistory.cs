/*
 * Stores a list of previously found devices as XML under a "History" root. The element name of
 * each entry (Serial, Enet, Ble or Bt) picks its concrete DeviceConnection subclass.
 * DeviceConnection converts in both directions between the communications library's
 * ConnectionAddress and these records: GetConnection builds a record from an address and a slave
 * id, and GetConnectionAddress turns a record back into an address. BLE and USB addresses yield no
 * record, and a BleConnection yields no address, so those kinds do not round-trip.
 */
using System.Xml.Serialization;

namespace IxviVelStudio2.Models
{
  [Serializable]
  [XmlRoot("History")]
  public class DeviceFoundHistory
  {
    /// <summary>
    /// XmlSerializer writes and reads each list item under the element name mapped to its runtime
    /// type, so a new DeviceConnection subclass needs its own XmlElement line here to be stored in
    /// Devices.
    /// </summary>
    [XmlElement("Serial", typeof(SerialConnection))]
    [XmlElement("Enet", typeof(EthernetConnection))]
    [XmlElement("Ble", typeof(BleConnection))]
    [XmlElement("Bt", typeof(BtConnection))]
    public List<DeviceConnection> Devices { get; set; } = [];
  }

  public abstract class DeviceConnection
  {
    public int SlaveId { get; set; }

    public DateTime LastConnected { get; set; }

    /// <summary>
    /// Only the slave id and the address fields are copied, so LastConnected keeps its default
    /// value. Ethernet records take the two IP addresses and no baud rate.
    /// </summary>
    public static DeviceConnection? GetConnection(BelsaBex.Communications.ConnectionAddress connectionAddress, int slaveId) =>
      connectionAddress.Type switch
      {
        BelsaBex.Communications.Enums.ConnectionType.Serial => new SerialConnection
        {
          SerialPort = connectionAddress.SerialPort,
          SlaveId = slaveId,
          BaudRate = connectionAddress.BaudRate
        },
        BelsaBex.Communications.Enums.ConnectionType.Bt => new BtConnection
        {
          SerialPort = connectionAddress.SerialPort,
          SlaveId = slaveId,
          BaudRate = connectionAddress.BaudRate
        },
        BelsaBex.Communications.Enums.ConnectionType.BLE => null,
        BelsaBex.Communications.Enums.ConnectionType.USB => null,
        BelsaBex.Communications.Enums.ConnectionType.Enet => new EthernetConnection
        {
          ClientIp = connectionAddress.ClientIpAddress,
          PeerIp = connectionAddress.PeerIpAddress,
          SlaveId = slaveId
        },
        _ => null,
      };

    /// <summary>
    /// Serial and Bt records hold the same fields, so only the concrete type decides which
    /// ConnectionType the rebuilt address gets.
    /// </summary>
    public BelsaBex.Communications.ConnectionAddress? GetConnectionAddress()
    {
      if (this is SerialConnection serialConnection)
        return new BelsaBex.Communications.ConnectionAddress(serialConnection.SerialPort, BelsaBex.Communications.Enums.ConnectionType.Serial,
          serialConnection.BaudRate);
      else if (this is BtConnection bluetoothConnection)
        return new BelsaBex.Communications.ConnectionAddress(bluetoothConnection.SerialPort,
          BelsaBex.Communications.Enums.ConnectionType.Bt, bluetoothConnection.BaudRate);
      else if (this is EthernetConnection ethernetConnection)
        return new BelsaBex.Communications.ConnectionAddress(ethernetConnection.ClientIp, ethernetConnection.PeerIp);
      else
        return null;
    }
  }

  public class SerialConnection : DeviceConnection
  {
    public string SerialPort { get; set; } = string.Empty;

    public int BaudRate { get; set; }
  }

  public class EthernetConnection : DeviceConnection
  {
    public string ClientIp { get; set; } = string.Empty;

    public string PeerIp { get; set; } = string.Empty;
  }

  public class BleConnection : DeviceConnection
  {
  }

  public class BtConnection : DeviceConnection
  {
    public string SerialPort { get; set; } = string.Empty;

    public int BaudRate { get; set; }
  }
}
