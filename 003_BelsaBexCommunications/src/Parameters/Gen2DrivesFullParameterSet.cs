/*
 * Bundles the optional parts of a full drive parameter read. Each validity property reports only
 * whether its part is non-null; the content is not checked.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.PLC;
using System.Collections.Generic;

namespace BelsaBex.Communications.Parameters;

public class Gen2DrivesFullParameterSet
{
	public Gen2BulkParameterSet ParameterSet { get; }
	public Gen2BulkParameterSet UserDefaultsParameterSet { get; }

	public bool IsParameterSetValid { get { return ParameterSet != null; } }
	public bool IsUserDefaultsParameterSetValid { get { return UserDefaultsParameterSet != null; } }

	/// <summary>
	/// Holds raw integer values. Validity means only non-null, so an empty array still counts as
	/// valid.
	/// </summary>
	public int[] Group0BulkRead { get; }
	
	public bool IsGroup0BulkReadValid { get { return Group0BulkRead != null; } }

	public List<ReadSingleParameterValues> ReadSingleParameterValues { get; }

	public bool IsReadSingleParameterValuesValid { get { return this.ReadSingleParameterValues != null; } }

	public Gen2PlcParameterInfo DrivesPlcParameterInformation { get; }

	public bool DrivesPlcParameterInformationValid { get { return DrivesPlcParameterInformation != null; } }
}
