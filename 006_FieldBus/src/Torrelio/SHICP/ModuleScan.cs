namespace FieldBus.Torrelio.SHICP;


/// <summary>
///     Contains data and methods available to an SHICP scan broadcast message.
/// </summary>
/// <seealso cref="IHicpMessage" />
internal class ModuleScan : IHicpMessage
{
    /// <summary>
    ///     A reference to an array of bytes representing the SHICP scan command.
    /// </summary>
    private readonly byte[] _scanBytes;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModuleScan" /> class.
    /// </summary>
    public ModuleScan(byte[] pcMacAddressBytes)
    {
        // The destination is the all-ones broadcast MAC, so every module on the segment can
        // answer. MsgType 0 marks a scan.
        _scanBytes = new ShicpEncapsulation
        {
            DestinationMacAddressBytes = new byte[] { 255, 255, 255, 255, 255, 255 },
            SourceMacAddressBytes = pcMacAddressBytes,
            Flags = 0,
            MsgType = 0
        }.GetBytes();
    }

    /// <summary>
    ///     Returns an array of bytes that represents an SHICP command.
    /// </summary>
    public byte[] GetBytes() => _scanBytes;

    /// <summary>
    ///     Returns the TORRELIO command code for this command object.
    /// </summary>
    /// <returns>An TorrelioCommandEnum value that identifies the TORRELIO command type for this message.</returns>
    public TorrelioCommandEnum GetCommandId()
    {
        return TorrelioCommandEnum.Scan;
    }

    /// <summary>
    ///     This message does not require the updating of the challenge bytes.
    /// </summary>
    /// <param name="challengeBytes"></param>
    public void UpdateChallengeBytes(byte[] challengeBytes)
    {
    }
}
