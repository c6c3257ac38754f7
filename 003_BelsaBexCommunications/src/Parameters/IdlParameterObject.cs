/*
 * Identifies a parameter by group, parameter number and optional sub-index, and reads or writes it
 * as bytes. A sub-index of zero selects IdlParameter, whose wire form omits the sub-index byte.
 * Any non-zero sub-index selects IdlParameterWithSub, which adds a third byte.
 */
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Parameters;

public class IdlParameterObject : ObjectIdentifier
{
	public byte Group { get; }
	public byte Parameter { get; }
	public byte SubIndex { get; }

	/// <summary>
	/// Casting to byte keeps only the low 8 bits in the default unchecked context, so 300 becomes
	/// 44.
	/// </summary>
	public IdlParameterObject(int group, int parameter, int subIndex = 0)
	:	this((byte)group, (byte)parameter, (byte)subIndex)
	{

	}

	public IdlParameterObject(byte group, byte parameter, byte subIndex = 0)
	{
		Id = (subIndex == 0) ? ObjectId.IdlParameter : ObjectId.IdlParameterWithSub;
		Group = group;
		Parameter = parameter;
		SubIndex = subIndex;
	}

	internal static IdlParameterObject Deserialise(BigEndianBinaryReader reader)
	{
		var group = reader.ReadByte();
		var parameter = reader.ReadByte();
		// The short wire form carries no sub-index, so the result always has sub-index 0.
		return new IdlParameterObject(group, parameter);
	}

	internal static IdlParameterObject DeserialiseWithSub(BigEndianBinaryReader reader)
	{
		var group = reader.ReadByte();
		var parameter = reader.ReadByte();
		var subIndex = reader.ReadByte();
		return new IdlParameterObject(group, parameter, subIndex);
	}

	internal override void Serialise(BigEndianBinaryWriter writer)
	{
		writer.WriteByte(Group);
		writer.WriteByte(Parameter);
		if (Id == ObjectId.IdlParameterWithSub)
		{
			writer.WriteByte(SubIndex);
		}
	}

	public override string ToString()
	{
		// Prints as "P1-5" for the short form and "P1-5.2" when a sub-index is present.
		var subIndex = (Id == ObjectId.IdlParameterWithSub) ? $".{SubIndex}" : "";
		return $"P{Group}-{Parameter}" + subIndex;
	}
}
