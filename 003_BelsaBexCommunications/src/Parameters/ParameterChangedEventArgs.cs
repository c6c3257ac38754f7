/*
 * Event data for one parameter update: identifier, value with status, capture time and optional
 * single-read details.
 */
using System;

namespace BelsaBex.Communications.Parameters;

public class ParameterChangedEventArgs : EventArgs
{
	public ObjectIdentifier Parameter { get; set; }
	public ValueWithStatus Value { get; set; }
	public DateTime UpdateTime { get; set; }
	public ReadSingleParameterValues? SingleReadValues { get; set; }
}
