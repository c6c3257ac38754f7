/*
 * Groups the group 0, main and user-default parameter values with the drive information they
 * describe.
 */
using BelsaBex.Communications.Discovery;

namespace BelsaBex.Communications.Parameters;

public class OptistickDriveInfo
{
	public ParameterSetValue[] Group0ParameterValues { get; set; }
	public ParameterSetValue[] ParameterValues { get; set; }
	public ParameterSetValue[] UserDefaultValues { get; set; }

	public DriveInformation DriveInfo { get; set; }
}
