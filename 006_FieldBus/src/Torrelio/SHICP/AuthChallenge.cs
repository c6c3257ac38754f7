/*
 * Builds the secure seed request and parses its reply. The request wraps a ShicpEncapsulation sent
 * from the PC MAC to the module MAC, and the response takes a four-byte challenge and a one-byte
 * validity period from the payload.
 */
namespace FieldBus.Torrelio.SHICP;

internal class AuthChallengeRequest : IHicpMessage
{
    /// <summary>
    /// The bytes are fixed at construction. GetCommandId returns RequestSeed, so
    /// TorrelioMessageBuilder parses the answer as an AuthChallengeResponse.
    /// </summary>
    public AuthChallengeRequest(byte[] pcMacAddressBytes, byte[] moduleMacAddressBytes)
    {
        var shicpEncapsulation = new Torrelio.SHICP.ShicpEncapsulation
        {
            DestinationMacAddressBytes = moduleMacAddressBytes,
            SourceMacAddressBytes = pcMacAddressBytes,
            Flags = 0X00,
            MsgType = 0X01,
        };

        MsgBytes = shicpEncapsulation.GetBytes();
    }

    private byte[] MsgBytes { get; }

    public byte[] GetBytes()
    {
        return MsgBytes;
    }
    public TorrelioCommandEnum GetCommandId()
    {
        return TorrelioCommandEnum.RequestSeed;
    }
    
    public void UpdateChallengeBytes(byte[] challengeBytes)
    {
    }
}

internal class AuthChallengeResponse : HicpMessageResponse
{
    public AuthChallengeResponse(byte[] messageBytes) : base(messageBytes)
    {
        var shicpEncapsulation = new Torrelio.SHICP.ShicpEncapsulation(messageBytes);

        var payloadBytesArray = shicpEncapsulation.PayloadBytes.ToArray();
        // A payload shorter than five bytes leaves Challenge null and IsDataValid false, so the
        // builder drops it. For example, payload {a, b, c, d, 30} gives Challenge {a, b, c, d} and
        // ValidityPeriod 30, and any further bytes are ignored.
        if (payloadBytesArray.Length < 5)
        {
            IsDataValid = false;
            return;
        }

        Challenge = new[] { payloadBytesArray[0], payloadBytesArray[1], payloadBytesArray[2], payloadBytesArray[3] };
        ValidityPeriod = payloadBytesArray[4];
        IsDataValid = true;
    }

    public byte[] Challenge { get; }
    public byte ValidityPeriod { get; }
    public bool IsDataValid { get; }
}
