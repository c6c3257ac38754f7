/*
 * Carries raw BLE chip byte sequences outside the normal framing. BleChipSend copies the given
 * bytes unchanged, without a header or Build, and stores how many reply bytes to wait for.
 * BleChipReceive depends on the base constructor returning early for IBleChipMsg, so no header,
 * length or checksum checks run, and its length is whatever arrived.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;

internal class BleChipSend : OptibusMessageGen2Send, IBleChipMsg
{
    public BleChipSend(byte[] msgBytes, int expectedReceiveLength)
    {
        _expectedReceiveLength = expectedReceiveLength;
        MessageBytes.AddRange(msgBytes);
    }

    public int ExpectedReceiveLength()
    {
        return _expectedReceiveLength;
    }

    private readonly int _expectedReceiveLength;

    public override bool MessageSupportsSyncing()
    {
        return false;
    }
}

internal class BleChipReceive : OptibusMessageGen2Receive, IBleChipMsg
{
    public BleChipReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
    }

    public override int MessageLength => MessageBytes.Count;

    public int ExpectedReceiveLength()
    {
        return 0;
    }
}
