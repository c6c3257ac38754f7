/*
 * Holds metadata and values for one object: type, flags, precision, display format, units,
 * sub-parameter count, and minimum, maximum, factory default, user default and current values with
 * status.
 */
namespace BelsaBex.Communications.Parameters;

public class ObjectInfo
{
	public uint Id { get; set; }

	public ParameterType Type { get; set; }

	public ParameterFlags Flags { get; set; }

	public int Precision { get; set; }

	public ParameterDisplayFormat DisplayFormat { get; set; }

	public int UnitsId { get; set; }

	public int NumberOfSubParameters { get; set; }

	public ValueWithStatus Minimum { get; set; }

	public ValueWithStatus Maximum { get; set; }

	public ValueWithStatus FactoryDefault { get; set; }

	public ValueWithStatus UserDefault { get; set; }

	public ValueWithStatus Current { get; set; }

	public DataType DataType { get; set; }
}
