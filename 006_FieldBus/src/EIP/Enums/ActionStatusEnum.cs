namespace FieldBus.EIP.Enums
{
    /// <summary>
    /// CIP general status of a reply; any value other than Success is an error code from the
    /// module. Unknown marks a reply that carried no CIP data.
    /// </summary>
    internal enum ActionStatusEnum : byte
    {
        Success = 0x00,
        Unknown = 0xFF,
    }
}
