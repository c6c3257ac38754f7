/*
 * Decodes big-endian binary messages from an in-memory stream by overriding BinaryReader's numeric
 * reads and adding 24-bit, 128-bit, length-prefixed string and enum readers. Every fixed-size read
 * goes through InternalRead, which fills the shared 16-byte _buffer from index 0. Each method then
 * builds its value from that buffer before the next read overwrites it. Length-prefixed readers
 * read their prefix through these overrides, so the prefix is big-endian too, and then fetch the
 * payload bytes. Calls consume the stream in order, so fields must be read in the sequence they
 * were written.
 */
using System;
using System.IO;
using System.Numerics;
using System.Text;
using BelsaBex.Communications.Extensions;

namespace BelsaBex.Communications.Messages.OptibusBinary;

/// <summary>
/// This is a wrapper around the .NET BinaryReader class that supports big endian byte order
/// The .NET BinaryReader class supports various data types but is hard coded in little endian it seems (based on looking at Reflected class file)
/// </summary>
class BigEndianBinaryReader : BinaryReader
{
    /// <summary>
    /// Scratch space for one value; 16 bytes fits the largest read, the 128-bit integers.
    /// </summary>
    readonly byte[] _buffer = new byte[16];
    /// <summary>
    /// Chunk buffer reused by ReadRemainingBytes to copy the stream 256 bytes at a time.
    /// </summary>
    readonly byte[] _remainingBytesBuffer = new byte[256];

    public BigEndianBinaryReader(byte[] data) : base(new MemoryStream(data))
    {

    }

    public BigEndianBinaryReader(MemoryStream memoryStream) : base(memoryStream)
    {

    }

    /// <summary>
    /// Returns -1 and ignores assignments when the stream is not a MemoryStream; both constructors
    /// supply a MemoryStream.
    /// </summary>
    public long Position
    {
        get => (BaseStream as MemoryStream)?.Position ?? -1;
        set
        {
            if (BaseStream is MemoryStream ms)
            {
                ms.Position = value;
            }
        }
    }

    public override byte ReadByte()
    {
        InternalRead(1);

        return _buffer[0];
    }

    public override sbyte ReadSByte()
    {
        InternalRead(1);

        return (sbyte)_buffer[0];
    }

    public override short ReadInt16()
    {
        InternalRead(2);

        // The first byte is the high byte: 0x12 0x34 gives 0x1234.
        return (short)((_buffer[0] << 8) | _buffer[1]);
    }

    public override ushort ReadUInt16()
    {
        InternalRead(2);

        return (ushort)((_buffer[0] << 8) | _buffer[1]);
    }

    public override int ReadInt32()
    {
        InternalRead(4);

        return (_buffer[0] << 24) | (_buffer[1] << 16) | (_buffer[2] << 8) | _buffer[3];

    }

    public override uint ReadUInt32()
    {
        InternalRead(4);

        return (uint)_buffer[0] << 24 | (uint)_buffer[1] << 16 | (uint)_buffer[2] << 8 | _buffer[3];
    }

    public override long ReadInt64()
    {
        InternalRead(8);

        // buffer1 is an int, so it is cast through uint before widening; widening the int directly
        // would sign-extend and set the upper 32 bits whenever its top bit is set.
        var buffer1 = (_buffer[0] << 24) | (_buffer[1] << 16) | (_buffer[2] << 8) | _buffer[3];
        var buffer2 = (uint)_buffer[4] << 24 | (uint)_buffer[5] << 16 | (uint)_buffer[6] << 8 | _buffer[7];
        return ((long)(uint)buffer1 << 32) | buffer2;
    }

    public override ulong ReadUInt64()
    {
        InternalRead(8);

        var buffer1 = (_buffer[0] << 24) | (_buffer[1] << 16) | (_buffer[2] << 8) | _buffer[3];
        var buffer2 = (uint)_buffer[4] << 24 | (uint)_buffer[5] << 16 | (uint)_buffer[6] << 8 | _buffer[7];
        return ((ulong)(uint)buffer1 << 32) | buffer2;
    }

    public BigInteger ReadInt128()
    {
        InternalRead(16);
        // BigInteger's byte-array constructor reads little-endian two's complement, so the
        // big-endian bytes are reversed first; a leading byte of 0x80 or more yields a negative
        // value.
        Array.Reverse(_buffer);

        return new BigInteger(_buffer);
    }

    public BigInteger ReadUInt128()
    {
        InternalRead(16);
        Array.Reverse(_buffer);

        // With isUnsigned true and isBigEndian false, the reversed bytes are read as a
        // non-negative number.
        return new BigInteger(_buffer, true, false);
    }

    public uint ReadUInt24()
    {
        InternalRead(3);

        return (uint)_buffer[0] << 16 | (uint)_buffer[1] << 8 | _buffer[2];
    }

    public int ReadInt24()
    {
        InternalRead(3);
        // Shifting left 8 and then arithmetically right 8 copies bit 23 into the top byte. For
        // example, FF FF FE becomes 0xFFFFFE00 (-512) and then -2.
        var result = (_buffer[0] << 16 | _buffer[1] << 8 | _buffer[2]) << 8 >> 8;
        return result;
    }

    public override float ReadSingle()
    {
        InternalRead(4);
        // BitConverter reads in the machine's byte order, so the big-endian bytes are reversed
        // into the order it expects on a little-endian machine.
        Array.Reverse(_buffer, 0, 4);

        return BitConverter.ToSingle(_buffer, 0);
    }

    public override double ReadDouble()
    {
        InternalRead(8);
        Array.Reverse(_buffer, 0, 8);

        return BitConverter.ToDouble(_buffer, 0);
    }

    public string ReadStringWithLength16()
    {
        int length = ReadUInt16();
        // The payload is read with BinaryReader's own ReadBytes, not the hiding ReadBytes below.
        return Encoding.UTF8.GetString(base.ReadBytes(length));
    }

    public string ReadStringWithLength8()
    {
        int length = ReadByte();
        return Encoding.UTF8.GetString(base.ReadBytes(length));
    }

    public string ReadStringWithVariableLength()
    {
        int length = ReadByte();
        // A prefix below 0x80 is the length itself. With the top bit set, its low 7 bits count the
        // big-endian length bytes that follow, so 0x82 0x01 0x2C gives 300.
        if ((length & 0x80) == 0x80) //variable length
        {
            var l = length & 0x7F;
            length = 0;
            for (var i = 0; i < l; i++)
            {
                length *= 256;
                length += ReadByte();
            }
        }
        else
        {
            length &= 0x7F;
        }

        return Encoding.UTF8.GetString(base.ReadBytes(length));
    }

    public byte[] ReadBytesWithLength16()
    {
        var length = ReadUInt16();
        return base.ReadBytes(length);
    }

    public T ReadEnumSByte<T>() where T : Enum
    {
        // Unboxing to T succeeds only when T's underlying type matches the type read, here sbyte;
        // otherwise the cast throws InvalidCastException.
        return (T)(object)ReadSByte();
    }

    public T ReadEnumByte<T>() where T : Enum
    {
        return (T)(object)ReadByte();
    }

    public T ReadEnumUInt16<T>() where T : Enum
    {
        return (T)(object)ReadUInt16();
    }

    public T ReadEnumInt16<T>() where T : Enum
    {
        return (T)(object)ReadInt16();
    }

    public T ReadEnumUInt32<T>() where T : Enum
    {
        return (T)(object)ReadUInt32();
    }

    public T ReadEnumInt32<T>() where T : Enum
    {
        return (T)(object)ReadInt32();
    }

    /// <summary>
    /// Hides BinaryReader.ReadBytes, so it is called only through a BigEndianBinaryReader
    /// reference; a short read throws EndOfStreamException instead of returning fewer bytes.
    /// </summary>
    public new byte[] ReadBytes(int count)
    {
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count), "Cannot have a negative count");
        }

        if (!BaseStream.CanRead)
        {
            throw new InvalidOperationException("Cannot read stream");
        }

        if (count == 0)
        {
            return Array.Empty<byte>();
        }

        var result = new byte[count];

        if (BaseStream.Read(result, 0, count) != count)
        {
            throw new EndOfStreamException("Too many bytes requested");
        }

        return result;
    }

    public byte[] ReadRemainingBytes()
    {
        using var ms = new MemoryStream(256);

        int bytesRead;
        // Read returns 0 only at the end of the stream, so everything from the current position
        // onward is copied.
        while ((bytesRead = BaseStream.Read(_remainingBytesBuffer, 0, _remainingBytesBuffer.Length)) != 0)
        {
            ms.Write(_remainingBytesBuffer, 0, bytesRead);
        }

        return ms.ToArray();
    }

    void InternalRead(int numBytes)
    {
        // Accepts 1 to 16 bytes, the size of _buffer; any other count is an argument error, while
        // a short stream is an end-of-stream error.
        if (numBytes is > 0 and <= 16)
        {
            if (BaseStream.Read(_buffer, 0, numBytes) != numBytes)
            {
                throw new EndOfStreamException();
            }
        }
        else
        {
            throw new ArgumentException(
                $"Invalid number of bytes requested. Requested: {numBytes}, Buffer Length: {_buffer.Length}", nameof(numBytes));
        }
    }

    public void Rewind()
    {
        BaseStream.Rewind();
    }
}
