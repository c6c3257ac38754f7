/*
 * Turns raw received bytes into a typed reply. The generation is inferred from the first byte and
 * compared with the generation the caller expects, then the bytes go to that generation's factory.
 * Null, empty, mismatched or unrecognised input gives null rather than an exception.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii;

internal sealed class OptibusMessageBuilder
{
    private readonly OptibusMessageGen1Factory _gen1Factory = new();
    private readonly OptibusMessageGen2Factory _gen2Factory = new();

    public IOptibusMessageReceive? BuildOptibusMessage(byte[] messageBytes, int expectedMessageGeneration)
    {
        if (messageBytes == null || messageBytes.Length < 1)
        {
            return null;
        }
        if (expectedMessageGeneration <= 0)
        {
            return null;
        }

        // Non-ASCII bytes or an unknown first byte give 0. The expected generation is at least 1
        // here, so 0 never matches.
        var actualMessageGeneration = GetMessageGeneration(messageBytes);
        if (expectedMessageGeneration != actualMessageGeneration)
        {
            return null;
        }

        return actualMessageGeneration switch
        {
            1 => _gen1Factory.BuildOptibusMessage(messageBytes),
            2 => _gen2Factory.BuildOptibusMessage(messageBytes),
            _ => throw new ArgumentOutOfRangeException(nameof(actualMessageGeneration), $"Unknown message generation {actualMessageGeneration}")
        };
    }

    private static int GetMessageGeneration(IReadOnlyList<byte> messageBytes)
    {
        // Only printable ASCII, carriage return and 255 pass. The generation 1 test runs first, so
        // a first byte accepted by both tests counts as generation 1.
        if (OptibusUtilities.IsAscii(messageBytes))
        {
            if (OptibusMessageGen1Factory.IsMessageGeneration1(messageBytes[0]))
            {
                return 1;
            }
            if (OptibusMessageGen2Factory.IsMessageGeneration2(messageBytes[0]))
            {
                return 2;
            }
        }
        return 0;
    }
}
