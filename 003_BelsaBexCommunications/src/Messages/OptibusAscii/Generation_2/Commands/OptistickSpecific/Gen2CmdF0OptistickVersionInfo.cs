/*
 * Asks the Optistick for its version information with command F0, using sub-function 0. It then
 * decodes the 42-byte reply into firmware version and revision, a random number, a serial number,
 * a status byte and a reserved byte.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdF0OptistickVersionInfoSend : OptibusMessageGen2Send
{
    public Gen2CmdF0OptistickVersionInfoSend() : base(255, 0xF0)
    {
        Writer.WriteByte(0);

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdF0OptistickVersionInfoReceive : OptibusMessageGen2Receive
{
    public Gen2CmdF0OptistickVersionInfoReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xF0);

        Reader.ReadByte(); // sub function code. Not used in this message

        // The version is sent as hundredths. For example, a raw value of 123 becomes 1.23.
        FirmwareVersion = Reader.ReadUInt16() / 100M;
        FirmwareRevision = Reader.ReadUInt16();
        RandomNumber = Reader.ReadUInt16();
        SerialNumber = Reader.ReadUInt64();
        OptiStickStatusInt = Reader.ReadByte();
        Reserved = Reader.ReadByte();
    }

    public override int MessageLength => 42;

    public decimal FirmwareVersion { get; }
    public int FirmwareRevision { get; }
    public int RandomNumber { get; }
    public ulong SerialNumber { get; }
    public int OptiStickStatusInt { get; }
    /// <summary>
    /// The status byte is cast to byte before the enum cast, so only the low eight bits are used.
    /// </summary>
    public OptistickSmartStatus OptistickSmartStatus => (OptistickSmartStatus)(byte)OptiStickStatusInt;
    public int Reserved { get; }
}
