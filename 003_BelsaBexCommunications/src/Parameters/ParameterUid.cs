/*
 * Identifies a parameter by a 16-bit UID with an optional 16-bit sub-index, written through the
 * big-endian writer. The one-argument constructor, or a zero sub-index, selects IdlParameterUid,
 * whose wire form holds only the UID. A non-zero sub-index selects IdlParameterUidWithSub, which
 * adds a second ushort.
 */
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Parameters;

public class ParameterUid : ObjectIdentifier
{
	public ushort SubIndex { get; }
	public ushort Uid { get; }

	public ParameterUid(ushort uid)
	{
		Id = ObjectId.IdlParameterUid;
		Uid = uid;
	}

	public ParameterUid(ushort uid, ushort subIndex)
	{
		Id = (subIndex == 0) ? ObjectId.IdlParameterUid : ObjectId.IdlParameterUidWithSub;
		Uid = uid;
		SubIndex = subIndex;
	}

	internal override void Serialise(BigEndianBinaryWriter writer)
	{
		writer.Write(Uid);
		if (Id == ObjectId.IdlParameterUidWithSub)
		{
			writer.Write(SubIndex);
		}
	}

	internal static ParameterUid Deserialise(BigEndianBinaryReader reader)
	{
		var uid = reader.ReadUInt16();
		// The short form has no sub-index on the wire, so SubIndex is left at 0.
		return new ParameterUid(uid);
	}

	internal static ParameterUid DeserialiseWithSub(BigEndianBinaryReader reader)
	{
		var uid = reader.ReadUInt16();
		var subIndex = reader.ReadUInt16();
		return new ParameterUid(uid, subIndex);
	}

	public override string ToString()
	{
		// Prints "PUID - 12" for the short form and "PUID - 12-3" with a sub-index.
		return (Id == ObjectId.IdlParameterUid) ? $"PUID - {Uid}" : $"PUID - {Uid}-{SubIndex}";
	}
}
