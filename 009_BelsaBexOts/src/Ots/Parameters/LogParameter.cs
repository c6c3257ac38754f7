using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A parameter holding a log of NumberOfSubParameters entries, each read at its own sub-index.
    /// The value is the newest entry; the display lists every entry.
    /// </summary>
    public class LogParameter : Parameter
    {
        private readonly LogParameterType _log;
        private int _entry;

        #region Constructor
        public LogParameter(LogParameterType definition, ParamGroup groupDefinition, IParameterGroup ownerGroup, ParameterManager manager)
            : base(definition, groupDefinition, ownerGroup, manager)
        {
            _log = definition;
            InitialiseValue(definition.DefaultValue);
            SubValues = Enumerable.Repeat(ValueRaw, definition.NumberOfSubParameters).ToArray();
            Units = definition.Units;
            var range = Manager.EvaluateRange(definition.ValidRanges)?.Split(':');
            if (range?.Length == 2)
            {
                MaxRaw = new ValueWithStatus(decimal.Parse(range[0], CultureInfo.InvariantCulture));
                MinRaw = new ValueWithStatus(decimal.Parse(range[1], CultureInfo.InvariantCulture));
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The address of each entry: the parameter's own address with sub-index 0, 1, 2...
        /// </summary>
        public IEnumerable<ObjectIdentifier> SubIndexs => Enumerable.Range(0, SubValues.Length).Select(GetSubIndex).ToList();

        /// <summary>
        /// The raw value of each entry.
        /// </summary>
        public ValueWithStatus[] SubValues { get; }

        public override string DisplayValue
        {
            get => string.Join(", ", Enumerable.Range(0, SubValues.Length).Select(FormatEntry));
            set => Notify(nameof(DisplayValue));
        }
        #endregion

        #region Methods
        internal ObjectIdentifier GetSubIndex(int entry)
        {
            return BulkTransferUid != null
                ? new ParameterUid(BulkTransferUid.Uid, (ushort)(BulkTransferUid.SubIndex + entry))
                : new IdlParameterObject(GroupNumber, ParameterNumber, SubIndex + entry);
        }

        /// <summary>
        /// An entry through the format string (where CURRENT(0) is that entry), else scaled by the
        /// multiplier and divisor.
        /// </summary>
        private string FormatEntry(int entry)
        {
            _entry = entry;
            var formatted = EvaluateFormatString();
            if (formatted is string text)
                return text;
            var raw = formatted is int number ? number : SubValues[entry].AsDecimal;
            var decimals = (int)Manager.EvaluateNumber(_log.DisplayResolution, 0);
            return (raw * (_log.Multiplier == 0 ? 1 : _log.Multiplier) / _log.DisplayDivisor).ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        public override int GetCurrentValue(int subIndex) => SubValues[_entry + subIndex].AsInt;
        #endregion
    }
}
