using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A drive's parameters on the monitors of 003, which know parameters only by their object ids.
    /// </summary>
    public static class ParameterMonitorExtensions
    {
        #region Fields
        private static readonly ConditionalWeakTable<IParameterMonitor, MonitoredParameters> Monitored = new ConditionalWeakTable<IParameterMonitor, MonitoredParameters>();
        #endregion

        /// <summary>
        /// Monitors the parameter: each value the monitor reads for it becomes its value.
        /// </summary>
        public static void AddParameter(this IParameterMonitor monitor, IParameter parameter, ParameterPriority priority = ParameterPriority.Normal)
        {
            Monitored.GetValue(monitor, m => new MonitoredParameters(m)).Add(parameter);
            monitor.AddParameter(parameter.ObjectId, priority);
        }

        /// <summary>
        /// The parameters added to one monitor, by object id.
        /// </summary>
        private sealed class MonitoredParameters
        {
            private readonly ConcurrentDictionary<ObjectIdentifier, IParameter> _parameters = new ConcurrentDictionary<ObjectIdentifier, IParameter>();

            public MonitoredParameters(IParameterMonitor monitor)
            {
                monitor.ParameterValueChanged += Monitor_ParameterValueChanged;
            }

            public void Add(IParameter parameter) => _parameters[parameter.ObjectId] = parameter;

            private void Monitor_ParameterValueChanged(object sender, ParameterChangedEventArgs e)
            {
                if (e.Value.IsStatusOk && _parameters.TryGetValue(e.Parameter, out var parameter))
                {
                    parameter.ValueRaw = e.Value;
                }
            }
        }
    }
}
