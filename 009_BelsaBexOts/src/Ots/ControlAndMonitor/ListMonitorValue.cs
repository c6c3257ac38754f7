using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.ControlAndMonitor
{
    /// <summary>
    /// A monitor value that is one of a list parameter's options, shown by the option text.
    /// </summary>
    public class ListMonitorValue : MonitorValue
    {
        public ListMonitorValue(MonitorVariable variable, ListParameter parameter)
            : base(variable, parameter)
        {
        }
    }
}
