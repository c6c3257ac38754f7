namespace FieldBus.EIP
{
    /// <summary>
    /// The Reset service on the identity object (class 0x01, instance 1); reset type 0 restarts
    /// the module as a power cycle would.
    /// </summary>
    internal class Reboot : EthernetMessage
    {
        public Reboot(uint sessionHandle, uint resetType) : base(sessionHandle)
        {
            MessageBytes = BuildCipRequest(sessionHandle, ResetService, 0x01, 1, null, new[] { (byte)resetType });
        }
    }

    internal class RebootResponse : GetSingleAttributeResponse
    {
        public RebootResponse(byte[] responseBytes) : base(responseBytes)
        {
        }
    }
}
