/*
 * Base for parameter identifiers. Deserialise reads the leading ObjectId byte and dispatches to
 * the matching subclass reader. It returns null for any other id, after consuming that byte.
 * Equality is by content. Group/parameter identifiers match on group, parameter and sub-index; UID
 * identifiers match on UID and sub-index. Identifiers of different kinds never match.
 */
using BelsaBex.Communications.Messages.OptibusBinary;
using System;

using CS = System.ValueTuple<byte, byte, byte>;
namespace BelsaBex.Communications.Parameters;

public abstract class ObjectIdentifier
{
	public ObjectId Id { get; protected set; }

	internal static ObjectIdentifier? Deserialise(BigEndianBinaryReader reader)
	{
		var oid = reader.ReadEnumByte<ObjectId>();
		return oid switch
		{
			ObjectId.IdlParameter => IdlParameterObject.Deserialise(reader),
			ObjectId.IdlParameterWithSub => IdlParameterObject.DeserialiseWithSub(reader),
			ObjectId.IdlParameterUid => ParameterUid.Deserialise(reader),
			ObjectId.IdlParameterUidWithSub => ParameterUid.DeserialiseWithSub(reader),
			_ => null,
		};
	}


	internal abstract void Serialise(BigEndianBinaryWriter writer);

	public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right)
	{
		// Two nulls compare equal, and null against a non-null value is false. Only a non-null
		// left side reaches Equals.
		if (left is null)
		{
			return right is null;
		}

		return left.Equals(right);
	}
	public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right)
	{
		return !(left == right);
	}


	public override bool Equals(object obj)
	{
		if (obj is ObjectIdentifier oi)
		{
			if (this is IdlParameterObject iop)
			{
				if (oi is IdlParameterObject iop2)
				{
					// Id is not compared. It follows from the sub-index, so equal fields imply an
					// equal Id.
					return (iop.Parameter == iop2.Parameter) &&
							(iop.Group == iop2.Group) &&
							(iop.SubIndex == iop2.SubIndex);
				}
			}
			else
			if (this is ParameterUid uid)
			{
				if (oi is ParameterUid uid2)
				{
					return (uid.Uid == uid2.Uid) && (uid.SubIndex == uid2.SubIndex);
				}
			}
		}
		// This is reached for null, non-identifier objects, mixed kinds, and any subclass other
		// than the two handled here.
		return false;
	}

	public override int GetHashCode()
	{
		return this switch
		{
			IdlParameterObject iop => new CS(iop.Parameter, iop.Group, iop.SubIndex).GetHashCode(),

			ParameterUid uid => uid.Uid.GetHashCode(),
			_ => throw new NotImplementedException()
		};
	}
}
