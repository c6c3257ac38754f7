namespace FieldBus.EIP.Enums
{
    /// <summary>
    /// Encapsulation command codes, carried in the first two bytes of every encapsulation header.
    /// </summary>
    internal enum CommandsEnum : ushort
    {
        ListIdentity = 0x63,
        RegisterSession = 0x65,
        UnRegisterSession = 0x66,
        SendRRData = 0x6F,
    }
}
