/*
 * Encodes values in big-endian order into a MemoryStream, in the layouts the matching reader
 * methods decode. The numeric overrides split the value into the shared 16-byte _buffer, most
 * significant byte first, and write out only the bytes used. Single bytes and byte arrays go
 * through BinaryWriter's own Write. The string writers encode the text as UTF-8 and put an 8-bit,
 * 16-bit or variable-length prefix before the bytes. After writing, Serialise returns the stream's
 * whole contents as a new array.
 */
using System;
using System.IO;
using BelsaBex.Communications.Extensions;

namespace BelsaBex.Communications.Messages.OptibusBinary;

/// <summary>
/// This is a wrapper around the .NET BinaryWriter class that supports big endian byte order
/// The .NET BinaryWriter class supports various data types but is hard coded in little endian it seems (based on looking at Reflected class file)
/// </summary>
class BigEndianBinaryWriter : BinaryWriter
{
    /// <summary>
    /// Scratch bytes for one encoded value; only the first 2, 4 or 8 are written out.
    /// </summary>
    readonly byte[] _buffer = new byte[16];

    /// <summary>
    /// Starts with 256 bytes of capacity, and the MemoryStream grows as needed.
    /// </summary>
    public BigEndianBinaryWriter() : base(new MemoryStream(256))
    {
    }

    /// <summary>
    /// Writes go into the caller's array, which cannot grow, so writing past its end throws
    /// NotSupportedException.
    /// </summary>
    public BigEndianBinaryWriter(byte[] buffer) : base(new MemoryStream(buffer))
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }
    }

    public override void Write(short value)
    {
        // The high byte comes first, so 0x1234 is written as 0x12 0x34.
        _buffer[0] = (byte)(value >> 8);
        _buffer[1] = (byte)value;
        OutStream.Write(_buffer, 0, 2);
    }

    public override void Write(ushort value)
    {
        _buffer[0] = (byte)(value >> 8);
        _buffer[1] = (byte)value;
        OutStream.Write(_buffer, 0, 2);
    }

    public override void Write(int value)
    {
        _buffer[3] = (byte)value;
        _buffer[2] = (byte)(value >> 8);
        _buffer[1] = (byte)(value >> 16);
        _buffer[0] = (byte)(value >> 24);
        OutStream.Write(_buffer, 0, 4);
    }

    public override void Write(uint value)
    {
        _buffer[3] = (byte)value;
        _buffer[2] = (byte)(value >> 8);
        _buffer[1] = (byte)(value >> 16);
        _buffer[0] = (byte)(value >> 24);
        OutStream.Write(_buffer, 0, 4);
    }

    public override void Write(long value)
    {
        // Each byte is the value shifted right by a multiple of 8, stored from index 7 back to 0,
        // so _buffer[0] holds bits 56 to 63.
        _buffer[7] = (byte)value;
        _buffer[6] = (byte)(value >> 8);
        _buffer[5] = (byte)(value >> 16);
        _buffer[4] = (byte)(value >> 24);
        _buffer[3] = (byte)(value >> 32);
        _buffer[2] = (byte)(value >> 40);
        _buffer[1] = (byte)(value >> 48);
        _buffer[0] = (byte)(value >> 56);
        OutStream.Write(_buffer, 0, 8);
    }

    public override void Write(ulong value)
    {
        _buffer[7] = (byte)value;
        _buffer[6] = (byte)(value >> 8);
        _buffer[5] = (byte)(value >> 16);
        _buffer[4] = (byte)(value >> 24);
        _buffer[3] = (byte)(value >> 32);
        _buffer[2] = (byte)(value >> 40);
        _buffer[1] = (byte)(value >> 48);
        _buffer[0] = (byte)(value >> 56);
        OutStream.Write(_buffer, 0, 8);
    }

    public override void Write(float value)
    {
        // GetBytes uses the machine's byte order; reversing it puts the most significant byte
        // first on a little-endian machine, the order ReadSingle reverses back.
        var bytes = BitConverter.GetBytes(value);
        _buffer[3] = (byte)bytes[0];
        _buffer[2] = (byte)bytes[1];
        _buffer[1] = (byte)bytes[2];
        _buffer[0] = (byte)bytes[3];
        OutStream.Write(_buffer, 0, 4);
    }

    public override void Write(double value)
    {
        var bytes = BitConverter.GetBytes(value);
        _buffer[7] = (byte)bytes[0];
        _buffer[6] = (byte)bytes[1];
        _buffer[5] = (byte)bytes[2];
        _buffer[4] = (byte)bytes[3];
        _buffer[3] = (byte)bytes[4];
        _buffer[2] = (byte)bytes[5];
        _buffer[1] = (byte)bytes[6];
        _buffer[0] = (byte)bytes[7];
        OutStream.Write(_buffer, 0, 8);
    }

    public  void WriteInt24(int value)
    {
        // Writes only the low 24 bits, high byte first; for values from -8388608 to 8388607,
        // ReadInt24 restores the original value, sign included.
        Write((byte)((value >> 16) & 0xFF));
        Write((byte)((value >> 8) & 0xFF));
        Write((byte)(value & 0xFF));
    }

    public  void WriteUInt24(uint value)
    {
        Write((byte)((value >> 16) & 0xFF));
        Write((byte)((value >> 8) & 0xFF));
        Write((byte)(value & 0xFF));
    }

    public void WriteStringWithLength16(string str)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(str);
        // The prefix is the UTF-8 byte count, not the character count; BinaryWriter's
        // Write(byte[]) then writes the bytes unchanged.
        Write((UInt16)bytes.Length);
        Write(bytes);
    }

    public void WriteStringWithLength8(string str)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(str);
        // The count is cast to a single byte, the prefix width ReadStringWithLength8 reads back.
        Write((byte)bytes.Length);
        Write(bytes);
    }

    public void WriteStringWithVariableLength(string str)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(str);
        WriteVariableLength(bytes.Length);
        Write(bytes);
    }

    /// <summary>
    /// Writes a single byte for lengths 0 to 127 and a long form otherwise, matching
    /// ReadStringWithVariableLength. For example, 300 needs two bytes, so the output is 0x82
    /// followed by 0x01 0x2C.
    /// </summary>
    public void WriteVariableLength(int length)
    {
        if (length < 0)
        {
            throw new ArgumentException("Length cannot be less than 0", nameof(length));
        }
        if (length >= 128)
        {
            byte numBytes;
            if (length <= 0xFF)
            {
                numBytes = 1;
            }
            else if (length <= 0xFFFF)
            {
                numBytes = 2;
            }
            else if (length <= 0xFFFFFF)
            {
                numBytes = 3;
            }
            else
            {
                numBytes = 4;
            }
            // The top bit marks the long form, and the low bits count the big-endian length bytes
            // that follow.
            WriteByte((byte)(0x80 + (byte)numBytes));
            switch (numBytes)
            {
                case 1:
                    WriteByte(length);
                    break;
                case 2:
                    Write((UInt16)length);
                    break;
                case 3:
                    WriteInt24(length);
                    break;
                case 4:
                    // Lengths above 0xFFFFFF use all four bytes; the length is non-negative here,
                    // so its sign bit is clear.
                    Write((Int32)length);
                    break;
                default:
                    throw new ArgumentException("invalid length", nameof(length));
            }
        }
        else
        {
            WriteByte((byte)length);
        }

    }

    /// <summary>
    /// Keeps only the low 8 bits and calls BinaryWriter's Write(byte), which involves no byte
    /// order.
    /// </summary>
    public void WriteByte(int v)
    {
        Write((byte)v);
    }

    public long Position
    {
        get => BaseStream.Position;
        set => BaseStream.Position = value;
    }

    public void WriteEnum<T>(T value) where T : Enum
    {
        // Converting the enum to its underlying integral type picks the overload and width;
        // ChangeType returns the value boxed, and each cast below unboxes the exact type of its
        // case.
        var type = Enum.GetUnderlyingType(value.GetType());
        var convertedValue = Convert.ChangeType(value, type);

        switch (Type.GetTypeCode(type))
        {

            case TypeCode.Byte:
                // A single byte has no order, so BinaryWriter's own writer is used.
                base.Write((byte)convertedValue);
                break;
            case TypeCode.SByte:
                base.Write((sbyte)convertedValue);
                break;
            case TypeCode.Int16:
                Write((short)convertedValue);
                break;
            case TypeCode.UInt16:
                Write((ushort)convertedValue);
                break;
            case TypeCode.Int32:
                Write((int)convertedValue);
                break;
            case TypeCode.UInt32:
                Write((uint)convertedValue);
                break;
            case TypeCode.Int64:
                Write((long)convertedValue);
                break;
            case TypeCode.UInt64:
                Write((ulong)convertedValue);
                break;

            case TypeCode.Empty:
            case TypeCode.String:
                    default:
                        throw new NotSupportedException($"Enums with the underlying type of {type} is not supported");
        }

    }

    public byte[] Serialise()
    {
        if (BaseStream is MemoryStream memoryStream)
        {
            // ToArray copies every byte written, whatever the current Position.
            return memoryStream.ToArray();
        }

        throw new InvalidOperationException("BaseStream is not a MemoryStream.");
    }

    public void Rewind()
    {
        BaseStream.Rewind();
    }
}
