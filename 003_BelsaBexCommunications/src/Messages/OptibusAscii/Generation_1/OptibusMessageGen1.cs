using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1;

/// <inheritdoc />
internal abstract class OptibusMessageGen1 : OptibusMessageAscii
{
    /// <inheritdoc />
    public override sealed int DriveAddress { get; set; }

    /// <inheritdoc />
    public override sealed int CommandNumber { get; set; }

    /// <summary>
    /// Derived classes set the address and command themselves.
    /// </summary>
    protected OptibusMessageGen1()
    { }

    /// <summary>
    /// Byte value, set at the beginning of each send messages sent
    /// </summary>
    public static readonly byte StartFlag0Send = Convert.ToByte('{');

    /// <summary>
    /// Byte value, set at the beginning of each send messages sent
    /// </summary>
    public static readonly byte StartFlag1Send = Convert.ToByte('|');

    /// <summary>
    /// Byte value, set at the beginning of each send messages sent
    /// </summary>
    public static readonly byte StartFlag2Send = Convert.ToByte('}');

    /// <summary>
    /// byte value validated in OptibusMessageGen1Receive
    /// </summary>
    public static readonly byte StartFlag0Receive = StartFlag0Send;

    /// <summary>
    /// byte value validated in OptibusMessageGen1Receive
    /// </summary>
    public static readonly byte StartFlag1Receive = StartFlag1Send;

    /// <summary>
    /// byte value validated in OptibusMessageGen1Receive
    /// </summary>
    public static readonly byte StartFlag2Receive = StartFlag2Send;
}
