/*
 * Builds a drive's dashboard values from a monitor definition and keeps each one's shown text in
 * step with its parameter. Create resolves each variable to a drive parameter, by UID or by group
 * and number, skips those the drive lacks, and wraps each by the parameter's kind. Each value
 * listens to its parameter and reports a change of Value when DisplayValue changes, so a bound
 * view re-reads it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.ControlAndMonitor
{
    /// <summary>
    /// One value of a drive's dashboard: a parameter named by the definition's monitor variables.
    /// </summary>
    public class MonitorValue : INotifyPropertyChanged
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<MonitorValue>();
        private readonly MonitorVariable _variable;
        private bool _isEnabled;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructor
        public MonitorValue(MonitorVariable variable, IParameter parameter)
        {
            _variable = variable;
            // Taken once from the variable; setting IsEnabled later changes only this value, not
            // the variable.
            _isEnabled = variable.IsEnabled;
            Parameter = parameter;
            parameter.PropertyChanged += (_, e) =>
            {
                // Only DisplayValue changes are passed on, renamed as Value, so an override of
                // Value in a subclass is re-read on the same event.
                if (e.PropertyName == nameof(IParameter.DisplayValue))
                    Notify(nameof(Value));
            };
        }
        #endregion

        #region Properties
        public IParameter Parameter { get; }

        public string Caption => Parameter.Description;

        public virtual string Value => Parameter.DisplayValue;

        /// <summary>
        /// Whether the user may switch this value on and off.
        /// </summary>
        public bool IsUserConfigurable => _variable.IsUserConfigurable;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                // Raised on every set, even when the value is unchanged.
                Notify(nameof(IsEnabled));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The values the definition lists, in its order; a variable naming a parameter the drive
        /// lacks is left out.
        /// </summary>
        public static List<MonitorValue> Create(MonitorDefinition definition, IParameterManager parameters)
        {
            var values = new List<MonitorValue>();
            // A null definition gives an empty list instead of throwing.
            foreach (var variable in definition?.MonitorVariables ?? new List<MonitorVariable>())
            {
                ObjectIdentifier id = variable.IsUsingUid
                    ? new ParameterUid((ushort)variable.Uid, (ushort)variable.SubIndex)
                    : new IdlParameterObject(variable.Group, variable.Parameter, variable.SubIndex);
                var parameter = parameters.GetParameter(id);
                if (parameter == null)
                {
                    Log.LogWarning("Monitor variable {Id} is not a parameter of this drive", id);
                    // Skipped after the warning, so the list can be shorter than the definition's
                    // variables and positions need not match.
                    continue;
                }
                // A range parameter gets a value that can show its format expression, a list
                // parameter its own kind, and any other the plain base.
                values.Add(parameter switch
                {
                    RangeParameter range => new RangeMonitorValue(variable, range),
                    ListParameter list => new ListMonitorValue(variable, list),
                    _ => new MonitorValue(variable, parameter)
                });
            }
            return values;
        }

        protected void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
