using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

/// <summary>
/// Base class for normal messages being sent to an OPTIBUS device
/// </summary>
internal abstract class OptibusMessageGen2Send : OptibusMessageGen2, IOptibusMessageSend
{
    /// <summary>
    /// Generates a message without finalising the CRC
    /// </summary>
    /// <param name="address">The address to send the message to</param>
    /// <param name="command">The command number being executed</param>
    protected OptibusMessageGen2Send(int address, byte command) : base()
    {
        // The normal frame is the start flag, the address and the command; data and checksum are
        // appended afterwards.
        Type = MsgType.Normal;
        DriveAddress = address;
        CommandNumber = command;
        
        Writer = new AsciiWriter();

        ((BinaryWriter) Writer).Write((char) StartFlag2Send);
        Writer.WriteByte(address);
        Writer.Write(command);
    }
    
    //Power specific constructors
    protected OptibusMessageGen2Send(char recordType,byte byteCount, int address) : this()
    {
        Type = MsgType.Power;
        EndFlag = Convert.ToByte('T');
        
        ((BinaryWriter) Writer).Write('S');
        ((BinaryWriter) Writer).Write(recordType);
        Writer.WriteByte(byteCount);
        Writer.Write(address);
    }

    //IO specific constructors
    protected OptibusMessageGen2Send(byte byteCount, int address, int command ) : this()
    {
        // IO records begin with ':' and use zero as the end flag, which Build then leaves off.
        Type = MsgType.Io;
        EndFlag = (byte)0;
        
        ((BinaryWriter) Writer).Write(':');
        Writer.WriteByte(byteCount);
        Writer.WriteInt24(address);
        Writer.WriteByte(command);
    }
    
    protected OptibusMessageGen2Send() : base()
    {
        Writer = new AsciiWriter();
    }
        
    public MsgType Type { get; private set; }
    protected AsciiWriter Writer { get; }

    /// <summary>
    /// Completes the construction of a message by finalising the checksum.
    /// </summary>
    /// <param name="startFlag"></param>
    public void Build(byte startFlag = (byte)0)
    {
        // A message made with the bare constructor and no type set cannot be built.
        if (Type == MsgType.Non)
        {
            throw new ArgumentException("Message cannot have type 'Non'");
        }
        
        var offset = 1;
        
        if (Type == MsgType.Power)
        {
            // Power frames skip both 'S' and the record type when summing, so the checksum starts
            // at offset two.
            offset = 2;
        }
        
        var arr = Writer.Serialise();
        var checksum = CalculateChecksum(arr, offset, arr.Length - offset);

        Writer.WriteByte(checksum);

        if (Type != MsgType.Io)
        {
            ((BinaryWriter) Writer).Write((char) EndFlag);
        }
        
        // The whole frame is serialised again after the checksum, so Build must run only once per
        // message.
        MessageBytes.AddRange(Writer.Serialise());

        if (startFlag > (byte) 0)
        {
            // A nonzero start flag replaces the first byte after the checksum is computed; this is
            // safe only because the start flag is outside the summed range.
            MessageBytes[0] = startFlag;
        }
    }

    public override bool MessageSupportsSyncing()
    {
        return MessageBytes[0] != StartFlagIoSend && MessageBytes[0] != StartFlagIoReceive &&
               MessageBytes[0] != StartFlagPowerSend && MessageBytes[0] != StartFlagPowerReceive &&
               MessageBytes[0] != StartFlagOptistickSend && MessageBytes[0] != StartFlagOptistickSmartProgramming;
    }
}
