using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.ControlAndMonitor
{
    /// <summary>
    /// A numeric monitor value, shown on a gauge; where the definition gives a format string, the
    /// value is that expression (legacy monitor grammar, or a { } Lua formula) shown as a label.
    /// </summary>
    public class RangeMonitorValue : MonitorValue
    {
        private readonly RangeParameter _parameter;

        public RangeMonitorValue(MonitorVariable variable, RangeParameter parameter)
            : base(variable, parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// The definition's display format of the value; its FormatString is the expression shown.
        /// </summary>
        public DisplayFormatSpecification MonitorVariableIndex => _parameter.FormatDisplay;

        public override string Value
        {
            get
            {
                var text = MonitorVariableIndex?.FormatString;
                return string.IsNullOrWhiteSpace(text) ? base.Value : _parameter.EvaluateMonitor(text)?.ToString();
            }
        }
    }
}
