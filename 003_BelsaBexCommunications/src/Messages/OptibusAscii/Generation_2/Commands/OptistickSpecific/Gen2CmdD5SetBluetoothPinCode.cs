/*
 * Builds the D5 request that sets a new PIN code and parses its reply. The send side pads the PIN
 * to eight decimal digits, splits it into two four-digit halves and writes each half as a 16-bit
 * value after a length byte. The receive side reads the two halves back and joins them into one
 * number.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdD5SetBluetoothPinCodeSend : OptibusMessageGen2Send
{
    public Gen2CmdD5SetBluetoothPinCodeSend(int address, int length, int newPinCode) : base(address, 0xD5)
    {
        // The eight-digit padding fixes the split point. For example, 1234 becomes "00001234",
        // which gives halves 0 and 1234.
        var pinCodeString = newPinCode.ToString("D8");

        var pinCode1 = int.Parse(pinCodeString[0..4]);
        var pinCode2 = int.Parse(pinCodeString[4..]);

        Writer.WriteByte(length);
        Writer.WriteUInt16(pinCode1);
        Writer.WriteUInt16(pinCode2);

        // Address 255 frames the message with the Optistick start flag. Any other address uses the
        // default framing.
        if (address == 255)
        {
            Build(StartFlagOptistickSend);
        }
        else
        {
            Build();
        }
    }
}

internal sealed class Gen2CmdD5SetBluetoothPinCodeReceive : OptibusMessageGen2Receive
{
    public Gen2CmdD5SetBluetoothPinCodeReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xD5);

        // The leading length byte is skipped here; only the two PIN halves are kept.
        Reader.ReadByte();
        var val1 = Reader.ReadUInt16();
        var val2 = Reader.ReadUInt16();

        // Each half is padded back to four digits before joining. For example, halves 12 and 3456
        // give "00123456", which parses to 123456.
        CurrentPinCode = int.Parse($"{val1:D4}{val2:D4}");
    }

    public override int MessageLength => 18;

    public int CurrentPinCode { get; }
}
