/*
 * Tests one scope channel against a ChannelRecord. On a match it stores the channel in first and
 * returns false; otherwise it returns true. Null IsRpm or IsPercent flags skip that units check,
 * and units compare case-insensitively.
 */
using BelsaBex.Ots.Scope;
using BelsaBex.UserFiles.OTP;

namespace IxviVelStudio2.Extensions;

public static class IScopeChannelExtension
{
	public static bool FilterAndMatchChannel(this IScopeChannel c, ChannelRecord channelRecord, ref IScopeChannel first)
	{
		var isRpm = c.Units.Equals("rpm", StringComparison.OrdinalIgnoreCase);
		
		if (channelRecord.IsRpm != null && channelRecord.IsRpm != isRpm)
			return true;
		
		var isPercent = c.Units.Equals("%", StringComparison.OrdinalIgnoreCase);
		
		if (channelRecord.IsPercent != null && channelRecord.IsPercent != isPercent)
			return true;
		
		
		if (c.Index == channelRecord.Id && c.Bit == channelRecord.SubIndex)
		{
			first = c;
			
			return false;
		}
		
		return true;
	}
}
