/*
 * Decodes the drive's 'a' reply into motor current, motor speed, speed-range scaling, pole pairs,
 * real-time power and power unit. The fields are read in wire order after the shared frame checks.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdADisplayValueReceive : OptibusMessageGen1Receive
{
    public Gen1CmdADisplayValueReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // 25 is the 7 framing characters plus 18 for the nine data bytes read below, at two
        // characters per byte. Any other length throws.
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('a');

        MotorCurrent = (int)Reader.ReadUInt16();
        MotorSpeed = (int)Reader.ReadUInt16();
        SpeedRangeScaling = Reader.ReadByte();
        MotorPolePairs = Reader.ReadByte();
        RealTimePower = (int)Reader.ReadUInt16();
        PowerUnit = Reader.ReadByte();
    }

    public int MotorCurrent { get; }

    public int MotorSpeed { get; }

    public int SpeedRangeScaling { get; }

    public int MotorPolePairs { get; }

    public int RealTimePower { get; }

    public int PowerUnit { get; }

    /// <inheritdoc />
    public override int MessageLength => 25;
}
