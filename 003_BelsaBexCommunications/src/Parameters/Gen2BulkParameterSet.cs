/*
 * Carries a bulk parameter set: values with visibility, the drive name, and group 0 visibility
 * keyed by integer.
 */
using System.Collections.Generic;

namespace BelsaBex.Communications.Parameters;

public class Gen2BulkParameterSet
{
	public ParameterSetValue[] ParameterValues { get; set; }
	public string DriveName { get; set; }
	public Dictionary<int, bool> Group0Visibility { get; set; }
}
