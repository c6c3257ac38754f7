/*
 * A value type pairing one parameter's integer value with its visibility flag.
 */
namespace BelsaBex.Communications.Parameters;

public struct ParameterSetValue
{
	public ParameterSetValue(int parameterValue, bool isVisible)
	{
		ParameterValue = parameterValue;
		IsVisible = isVisible;
	}
	public int ParameterValue { get; set; }
	public bool IsVisible { get; set; }
}
