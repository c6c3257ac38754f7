/*
 * Names a target device behind a connection in one of several addressing schemes: a slave ID
 * alone, a slave ID with a slot, or a slave ID with a second ID for the OptiFlow scheme. Static
 * factories build fixed addresses, and the two setters re-point an existing instance.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications;

public class DeviceAddress
{
    public byte SlaveId { get; private set; }

    public byte OptiFlowId { get; private set; }

    public int Slot { get; private set; }

    public AddressingScheme Scheme { get; private set; }

    private DeviceAddress(byte slaveId, int slot)
    {
        SlaveId = slaveId;
        Slot = slot;
        Scheme = AddressingScheme.Slot;
    }

    private DeviceAddress(byte slaveId)
    {
        SlaveId = slaveId;
        Scheme = AddressingScheme.Self;
    }

    private DeviceAddress(byte slaveId, byte optiFlowId)
    {
        SlaveId = slaveId;
        OptiFlowId = optiFlowId;
        Scheme = AddressingScheme.OptiFlow;
    }

    /// <summary>
    /// Leaves every property at its default, so SlaveId and Slot are 0 until a setter is called.
    /// </summary>
    public DeviceAddress()
    {
    }

    public void SetAddressDrive(byte slaveId)
    {
        SlaveId = slaveId;
        Slot = 0;
        Scheme = AddressingScheme.Slot;
    }

    public void SetAddressDeviceDirect(byte slaveId)
    {
        SlaveId = slaveId;
        // Slot and OptiFlowId keep their earlier values; only Scheme decides which of them
        // ToString shows.
        Scheme = AddressingScheme.Self;
    }

    public static DeviceAddress AddressDrive(byte slaveId)
    {
        // The literal 0 is an int, so overload resolution picks the slot constructor over the
        // byte-pair one, giving slot 0 in the Slot scheme.
        return new DeviceAddress(slaveId, 0);
    }

    public static DeviceAddress AddressDriveSlot(byte slaveId, int slot)
    {
        return new DeviceAddress(slaveId, slot);
    }

    public static DeviceAddress AddressDeviceDirect(byte slaveId)
    {
        return new DeviceAddress(slaveId);
    }

    public static DeviceAddress AddressOptiFlowDrive(byte slaveId, byte optiFlowId)
    {
        return new DeviceAddress(slaveId, optiFlowId);
    }

    public override string ToString()
    {
        return Scheme switch
        {
            AddressingScheme.Self => $"Self @ {SlaveId}",
            AddressingScheme.Slot => $"Slot {Slot} @ {SlaveId}",
            AddressingScheme.OptiFlow => $"OptiFlow {OptiFlowId} @ {SlaveId}",
            AddressingScheme.IpRouting => "IP routing",
            AddressingScheme.InternalRoutingData => "Internal",
            _ => base.ToString()
        };
    }
}
