using System.Text;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

namespace BelsaBex.Communications.Messages.OptibusAscii;

internal abstract class OptibusMessageAscii
{
    public List<byte> MessageBytes { get; protected set; } = [];
    protected byte EndFlag { get; set; } = CarriageReturn;

    public abstract int CommandNumber { get; set; }
    public abstract int DriveAddress { get; set; }

    public const byte CarriageReturn = 13;

    /// <summary>Returns whether or not the result of the message indicates that communication is in sync (i.e. whether the drive is not still processing from a previous message).</summary>
    public virtual bool MessageSupportsSyncing()
    {
      return true;
    }

    public static byte CalculateChecksum(byte[] bytes, int startIndex, int length)
    {
        // A leading ':' marks an IO programming message, and a leading 'S' marks a power
        // programming message; both use a different checksum over hex pairs.
        if (bytes[0] == ':')
        {
            // This doesn't have a check code between :: and CR - therefore it is not thrown an exception for being an invalid message (the OptibusMessageBuilder
            // doesn't 'know' about programming messages as they do not surround all messages).  However, it does not have the correct checkcode, so is flagged
            // as never being valid (checkbytes don't match - but they can't as the fields are swapped).
            return CalculateProgrammingChecksum(bytes, startIndex, length, false);
        }
        if (bytes[0] == 'S')
        {
            // This doesn't have a check code between :: and CR - therefore it is not thrown an exception for being an invalid message (the OptibusMessageBuilder
            // doesn't 'know' about programming messages as they do not surround all messages).  However, it does not have the correct checkcode, so is flagged
            // as never being valid (checkbytes don't match - but they can't as the fields are swapped).
            return CalculateProgrammingChecksum(bytes, startIndex, length, true);
        }

        // The sum wraps modulo 256 as bytes are added. The result is the one's complement of that
        // sum.
        byte checksumByte = 0;
        for (var index = startIndex; index < startIndex + length; index++)
        {
            checksumByte += bytes[index];
        }
        // ones complement
        checksumByte = (byte)~checksumByte;
        return checksumByte;
    }

    /// <summary>
    /// NB This isn't verified for a multi block program download - however seemingly Optibus only deals
    /// with single block downloads so this method is fine.
    /// </summary>
    public static byte CalculateProgrammingChecksum(byte[] bytes, int startIndex, int length, bool isPower)
    {
        byte checksumByte = 0;

        // Each step consumes two hex characters as one byte, so length must be even or the read at
        // index + 1 can go past the range.
        for (var index = startIndex; index < startIndex + length; index += 2)
        {
            var byteString = Encoding.ASCII.GetString([bytes[index], bytes[index + 1]]);
            var programmingByte = Convert.ToInt32(byteString, 16);
            checksumByte += (byte)(programmingByte & 0xFF);
        }

        if (isPower)
        {
            checksumByte =  GetPowerChecksum(checksumByte);
        }
        else
        {
            checksumByte = GetIoChecksum(checksumByte);
        }

        return checksumByte;
    }

    private static byte GetIoChecksum(byte checksumByte)
    {
        // The IO checksum is the two's complement negation: a sum of 0x10 gives 0xF0, so the sum
        // plus the checksum is 0 modulo 256.
        checksumByte = (byte)(0 - (checksumByte & 0xFF));
        return checksumByte;
    }

    private static byte GetPowerChecksum(byte checksumByte)
    {
        // The power checksum is the one's complement: a sum of 0x10 gives 0xEF.
        checksumByte = (byte)(~checksumByte & 0xff);
        return checksumByte;
    }

    /// <summary>
    /// Generation is decided by the concrete type; any other subclass throws.
    /// </summary>
    public int Generation => this switch
    {
        OptibusMessageGen1 => 1,
        OptibusMessageGen2 => 2,
        _ => throw new NotSupportedException("Unknown generation")
    };

    public override string ToString()
    {
        return Encoding.ASCII.GetString(MessageBytes.ToArray());
    }
}
