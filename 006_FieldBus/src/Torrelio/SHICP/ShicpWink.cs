namespace FieldBus.Torrelio.SHICP;

using System.Collections.Generic;

/// <summary>
///     Contains data and methods available to the wink command for SHICP devices.
/// </summary>
/// <seealso cref="IHicpMessage" />
internal class ShicpWink : IHicpMessage
{
    /// <summary>
    /// Used only as the hash key. The wink payload itself never carries it.
    /// </summary>
    private readonly string _currentPassword;
    private readonly byte[] _moduleMacAddress;
    private readonly byte[] _pcMacAddressBytes;

    /// <summary>
    ///     The wink payload bytes
    /// </summary>
    private byte[] WinkBytes;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ShicpWink" /> class.
    /// </summary>
    /// <param name="challengeBytes">The challenge bytes.</param>
    /// <param name="pcMacAddressBytes"></param>
    /// <param name="moduleMacAddress"></param>
    /// <param name="currentPassword"></param>
    public ShicpWink(byte[] challengeBytes, byte[] pcMacAddressBytes, byte[] moduleMacAddress, string currentPassword)
    {
        _pcMacAddressBytes = pcMacAddressBytes;
        _moduleMacAddress = moduleMacAddress;
        _currentPassword = currentPassword;
        UpdateChallengeBytes(challengeBytes);
    }

    /// <summary>
    ///     Returns an array of bytes suitable for sending over HICP.
    /// </summary>
    /// <returns>an array of bytes</returns>
    public byte[] GetBytes() => WinkBytes;

    /// <summary>
    ///     Returns the TORRELIO command code for this command object.
    /// </summary>
    /// <returns>An TorrelioCommandEnum value that identifies the TORRELIO command type for this message.</returns>
    public TorrelioCommandEnum GetCommandId()
    {
        return TorrelioCommandEnum.Wink;
    }

    /// <summary>
    ///     Updates the hash value of the message.
    /// </summary>
    /// <param name="challengeBytes">The challenge bytes.</param>
    public void UpdateChallengeBytes(byte[] challengeBytes)
    {
        byte length = 0x00;
        // The wink payload is one zero byte, and the hash is computed over that byte.
        byte[] payload = { length };
        var hash = new TorrelioHash()
            .Encode(challengeBytes, _currentPassword, payload, 32);

        // MsgType 3 marks a wink. The frame has the same layout as configure: hash first, then
        // payload.
        var winkEncapsulation = new ShicpEncapsulation
        {
            DestinationMacAddressBytes = _moduleMacAddress,
            SourceMacAddressBytes = _pcMacAddressBytes,
            Flags = 0,
            MsgType = 3
        };
        winkEncapsulation.PayloadBytes.AddRange(hash);
        winkEncapsulation.PayloadBytes.AddRange(payload);

        // The frame is cached for GetBytes and rebuilt whenever the challenge changes.
        WinkBytes = winkEncapsulation.GetBytes();
    }
}
