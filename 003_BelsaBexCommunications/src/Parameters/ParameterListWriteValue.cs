/*
 * A group, parameter number and integer value for a write.
 */
namespace BelsaBex.Communications.Parameters;

public class ParameterListWriteValue
{
	public int GroupNumber { get; set; }
	public int ParameterNumber { get; set; }
	public int ParameterValue { get; set; }
}
