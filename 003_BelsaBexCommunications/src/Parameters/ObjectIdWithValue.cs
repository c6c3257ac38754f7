/*
 * Pairs a parameter identifier with its value and status. As a record, equality compares both
 * properties through their own Equals.
 */
namespace BelsaBex.Communications.Parameters;

public record ObjectIdWithValue
{
	public ObjectIdWithValue(ObjectIdentifier obj, ValueWithStatus value)
	{
		Obj = obj;
		Value = value;
	}

	public ValueWithStatus Value { get; set; }
	public ObjectIdentifier Obj { get; set; }
}
