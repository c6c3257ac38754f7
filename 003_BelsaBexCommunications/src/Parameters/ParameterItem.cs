/*
 * Describes one parameter for display or editing: identifier, value, limits, defaults, flags,
 * formatting, data type and sub-index count.
 */
namespace BelsaBex.Communications.Parameters;

public class ParameterItem
{
	/// <summary>
	/// Starts as an empty string. It is separate from Parameter, and nothing here keeps the two in
	/// step.
	/// </summary>
	public string ParameterId { get; set; } = string.Empty;

	public ParameterItem(ObjectIdentifier parameter)
	{
		Parameter = parameter;
	}

	public ObjectIdentifier Parameter { get; set; }

	public ValueWithStatus Value { get; set; }

	public int DecimalPlaces { get; set; }

	public int UnitId { get; set; }

	public ValueWithStatus Minimum { get; set; }
	public ValueWithStatus Maximum { get; set; }
	public ValueWithStatus Default { get; set; }
	public ValueWithStatus UserDefault { get; set; }
	public ParameterFlags Flags { get; set; }
	public int NumberOfSubIndexes { get; set; }
	public ParameterType Type { get; set; }
	public ParameterDisplayFormat Format { get; set; }
	public DataType DataType { get; set; }
}
