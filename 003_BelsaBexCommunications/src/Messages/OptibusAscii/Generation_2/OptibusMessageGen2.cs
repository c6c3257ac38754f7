/*
 * Base for second-generation ASCII messages. It holds the start characters that open each kind of
 * message sent or received, and it seals the drive address and command number as plain stored
 * properties that derived messages cannot override.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

internal abstract class OptibusMessageGen2 : OptibusMessageAscii
{
    public static readonly byte StartFlagOptistickSmartProgramming = Convert.ToByte('<');
    public static readonly byte StartFlag0ShowAddressSend = Convert.ToByte('$');
    public static readonly byte StartFlag0Send = Convert.ToByte('*');
    public static readonly byte StartFlag1Send = Convert.ToByte('&');
    public static readonly byte StartFlag2Send = Convert.ToByte('(');
    public static readonly byte StartFlagIoSend = Convert.ToByte(':');
    public static readonly byte StartFlagPowerSend = Convert.ToByte('S');
    public static readonly byte StartFlagOptistickSend = Convert.ToByte('+');

    public static readonly byte StartFlag0Receive = Convert.ToByte('%');
    public static readonly byte StartFlag1Receive = Convert.ToByte('\'');
    public static readonly byte StartFlag2Receive = Convert.ToByte(')');
    /// <summary>
    /// The IO and power receive flags are the same as their send flags, ':' and 'S', so the first
    /// byte alone cannot tell direction for these kinds. These are also the two first bytes for
    /// which CalculateChecksum uses the programming checksum.
    /// </summary>
    public static readonly byte StartFlagIoReceive = Convert.ToByte(':');
    public static readonly byte StartFlagPowerReceive = Convert.ToByte('S');
    public static readonly byte StartFlagOptistickReceive = Convert.ToByte(',');

    public sealed override int DriveAddress { get; set; }
    public sealed override int CommandNumber { get; set; }
}
