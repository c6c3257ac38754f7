/*
 * Decodes big-endian binary records describing Ethernet process data. Every record starts with a
 * module UID with sub-index and a 16-bit length. Config records then give how the parameter is
 * identified, a status byte and, when present, object info with limits, defaults and current
 * value. Data records give a status byte and a typed value. ProcessDataCollection reads data
 * records one after another until the end of the stream.
 */
using System.Collections;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Option.Generation_3;

public class ProcessDataConfig
{
    /// <summary>
    ///     Overall status
    /// </summary>
    public ValueStatus ParameterStatus { get; private set; } = ValueStatus.Unknown;

    internal ProcessDataConfig(BigEndianBinaryReader reader)
    {
        // The UID and length are always read, so a record with zero length takes up exactly these
        // bytes.
        ModuleUid = ParameterUid.DeserialiseWithSub(reader);

        // The length is unsigned, so the early return happens only for 0, leaving the type at its
        // default and the numeric representation null.
        var configLength = reader.ReadUInt16();
        if (configLength <= 0)
            return;

        // For an identifier type outside the four cases, no number is read and the parse goes
        // straight on to the read-only data length.
        ParameterIdType = reader.ReadEnumByte<ObjectId>();
        switch (ParameterIdType)
        {
            case ObjectId.IdlParameter:
                ParameterNumericRepresentation = reader.ReadUInt16();
                ParameterNumericRepresentationAsString =
                    $"{ParameterNumericRepresentation >> 8 & 0xFF:D2}{ParameterNumericRepresentation & 0xFF:D2}{0:D2}";
                break;
            case ObjectId.IdlParameterWithSub:
                ParameterNumericRepresentation = reader.ReadUInt24();
                ParameterNumericRepresentationAsString =
                    $"{ParameterNumericRepresentation >> 16 & 0xFF:D2}{ParameterNumericRepresentation >> 8 & 0xFF:D2}{ParameterNumericRepresentation & 0xFF:D2}";
                break;
            case ObjectId.IdlParameterUid:
                ParameterNumericRepresentation = reader.ReadUInt16();
                ParameterNumericRepresentationAsString = $"{ParameterNumericRepresentation}";
                break;
            case ObjectId.IdlParameterUidWithSub:
                ParameterNumericRepresentation = reader.ReadUInt32();
                ParameterNumericRepresentationAsString = $"{ParameterNumericRepresentation}";
                break;
        }

        // This length includes the status byte, so a value of 1 or less means only the status
        // follows and no object info is read.
        var readOnlyDataLength = reader.ReadUInt16();
        ParameterStatus = (ValueStatus)reader.ReadByte();
        if (readOnlyDataLength <= 1)
            return;

        ParameterInfo = new ObjectInfo
        {
            Id = reader.ReadUInt16(),
            Flags = (ParameterFlags)reader.ReadUInt16(),
            Precision = reader.ReadByte(),
            DisplayFormat = (ParameterDisplayFormat)reader.ReadByte(),
            UnitsId = reader.ReadByte(),
            NumberOfSubParameters = reader.ReadByte(),
            DataType = (DataType)reader.ReadByte()
        };

        // Time types read their limits as plain UInt16 values with precision 0, while the defaults
        // and current value below use the item's own data type and precision.
        if (ParameterInfo.DataType is DataType.TimeOfDay or DataType.TimeOfYear)
        {
            // The order of reads must match the byte layout: minimum, maximum, factory default,
            // user default, then current.
            ParameterInfo.Minimum = reader.GetValue(DataType.UInt16, 0, ValueStatus.Ok);
            ParameterInfo.Maximum = reader.GetValue(DataType.UInt16, 0, ValueStatus.Ok);
        }
        else
        {
            ParameterInfo.Minimum = reader.GetValue(ParameterInfo.DataType, ParameterInfo.Precision, ValueStatus.Ok);
            ParameterInfo.Maximum =
                reader.GetValue(ParameterInfo.DataType, ParameterInfo.Precision, ValueStatus.Ok);
        }

        ParameterInfo.FactoryDefault =
            reader.GetValue(ParameterInfo.DataType, ParameterInfo.Precision, ValueStatus.Ok);
        ParameterInfo.UserDefault =
            reader.GetValue(ParameterInfo.DataType, ParameterInfo.Precision, ValueStatus.Ok);
        ParameterInfo.Current = reader.GetValue(ParameterInfo.DataType, ParameterInfo.Precision, ValueStatus.Ok);
    }

    /// <summary>
    ///     Module UID for this item
    /// </summary>
    public ParameterUid ModuleUid { get; }

    /// <summary>
    ///     The way of identifying the parameter
    /// </summary>
    public ObjectId ParameterIdType { get; }

    /// <summary>
    ///     The numeric value for the parameter i.e. Top Byte * 2^16 + bottom byte * 2^8
    /// </summary>
    public uint? ParameterNumericRepresentation { get; }

    /// <summary>
    ///     The user-accessible representation of the parameter i.e. Top.Bottom
    /// </summary>
    public string? ParameterNumericRepresentationAsString { get; }

    /// <summary>
    ///     Object ID representation
    /// </summary>
    public ObjectIdentifier? ParameterId
    {
        get
        {
            // Returns null when no identifier was read, that is when the config length was zero or
            // the type matched no case.
            if (ParameterNumericRepresentation is not { } parameter)
                return null;

            switch (ParameterIdType)
            {
                case ObjectId.IdlParameter:
                    // The top byte has 10 subtracted, so 0x0B05 gives IdlParameterObject(1, 5).
                    return new IdlParameterObject((int)(((parameter >> 8) & 0xFF) - 10),
                        (int)(parameter & 0xFF));
                case ObjectId.IdlParameterWithSub:
                    return new IdlParameterObject((int)(((parameter >> 16) & 0xFF) - 10),
                        (int)((parameter >> 8) & 0xFF), (int)(parameter & 0xFF));
                case ObjectId.IdlParameterUid:
                    return new ParameterUid((ushort)(parameter & 0xFFFF));
                case ObjectId.IdlParameterUidWithSub:
                    return new ParameterUid((ushort)((parameter >> 16) & 0xFFFF), (ushort)(parameter & 0xFFFF));
                case ObjectId.Invalid:
                default:
                    return null;
            }
        }
    }

    public ObjectInfo? ParameterInfo { get; }
}

public class ProcessDataCollection : IReadOnlyCollection<ProcessData>
{
    private readonly List<ProcessData> _items = [];

    internal ProcessDataCollection(BigEndianBinaryReader reader)
    {
        // Each ProcessData constructor consumes exactly its own record, so the loop moves forward
        // by one record at a time; an empty stream gives an empty collection.
        while (reader.Position < reader.BaseStream.Length)
        {
            _items.Add(new ProcessData(reader));
        }
    }

    public IEnumerator<ProcessData> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int Count => _items.Count;
}

public class ProcessData
{
    /// <summary>
    ///     Overall status
    /// </summary>
    public ValueWithStatus Value { get; } = ValueWithStatus.Unknown;

    internal ProcessData(BigEndianBinaryReader reader)
    {
        ModuleUid = ParameterUid.DeserialiseWithSub(reader);

        // A length of 0 leaves Value as Unknown, 1 carries only a status, and more than 1 adds a
        // type byte and a value.
        var dataLength = reader.ReadUInt16();
        if (dataLength <= 0)
            return;

        var status = reader.ReadByte();
        // A status byte outside the enum becomes Unknown rather than an undefined enum value.
        var valueStatus = Enum.IsDefined(typeof(ValueStatus), status) ? (ValueStatus)status : ValueStatus.Unknown;

        if (dataLength > 1)
        {
            var dataType = reader.ReadByte();
            var readDataType = DataType.Unknown;
            // An unrecognised type byte is passed on as DataType.Unknown, and the value is always
            // read with precision 0.
            if (Enum.IsDefined(typeof(DataType), dataType))
                readDataType = (DataType)dataType;

            Value = reader.GetValue(readDataType, 0, valueStatus);
        }
        else
        {
            Value = new ValueWithStatus(valueStatus);
        }
    }

    /// <summary>
    ///     Module UID for this item
    /// </summary>
    public ParameterUid ModuleUid { get; }
}
