/*
 * Holds the values from reading one parameter: current value, limits, boundary, display symbol,
 * unit, decimals and sign flag. DisplayType reinterprets DisplaySymbol as ParameterDisplayType.
 */
using BelsaBex.Communications.Utils;
using System;

namespace BelsaBex.Communications.Parameters;

public class ReadSingleParameterValues
{
	public IdlParameterObject Id { get; set; }
	public int CurrentValue { get; set; }
	public int Max { get; set; }
	public int Min { get; set; }
	public int Boundary { get; set; }
	public int DisplaySymbol { get; set; }
	public int Unit { get; set; }
	public int Decimal { get; set; }
	public bool SignFlag { get; set; }
	public ParameterDisplayType DisplayType => (ParameterDisplayType)DisplaySymbol;

	/// <summary>
	/// Id is left out of equality, so readings of different parameters with identical values
	/// compare equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is ReadSingleParameterValues other)
		{
			return Equals(other);
		}

		return false;
	}

	private bool Equals(ReadSingleParameterValues other)
	{
		return CurrentValue == other.CurrentValue &&
			   Max == other.Max &&
			   Min == other.Min &&
			   Boundary == other.Boundary &&
			   DisplaySymbol == other.DisplaySymbol &&
			   Unit == other.Unit &&
			   Decimal == other.Decimal &&
			   SignFlag == other.SignFlag;
	}

	public override int GetHashCode()
	{
		// Hashes the same fields Equals compares, so equal instances produce equal hashes.
		return Hasher.Combine(CurrentValue, Max, Min, Boundary, DisplaySymbol, Unit, Decimal, SignFlag);
	}
}
