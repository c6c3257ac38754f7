/*
 * Holds one PLC parameter's description, number, range, sign, unit and decimal places.
 */
namespace BelsaBex.Communications.PLC;

public class PlcParameterInformation
{
	public string ParameterDescription { get; set; }
	public int ParameterNumber { get; set; }
	public int Max { get; set; }
	/// <summary>
	/// Min is derived rather than stored. It is 0 when unsigned and -Max when signed, so a signed
	/// Max of 500 gives -500.
	/// </summary>
	public int Min { get
		{
			if (!this.IsSigned) return 0;
			return -this.Max;
		} }
	public bool IsSigned { get; set; }
	public int Unit { get; set; }
	public int Decimal { get; set; }
}
