/*
 * Turns a parameter's raw value into display text and back, and keeps its raw range and units
 * current. Evaluate runs whenever the manager re-evaluates its parameters; it reads ValidRanges
 * and Units again and notifies only when they differ. Reading goes through ScaleToDisplay and
 * writing through FromDisplay, and a custom Lua formula in the definition replaces either
 * direction. A units text set by hand wins over the evaluated units until it is set back to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A numeric parameter. Display = raw * Multiplier / DisplayDivisor + Offset, shown with
    /// DisplayResolution decimal places; ValidRanges gives the raw "max:min". Each of these may be
    /// a number, a { } Lua formula or a legacy expression.
    /// </summary>
    public class RangeParameter : Parameter
    {
        #region Fields
        /// <summary>
        /// Multiplier, divisor and resolution are re-evaluated from this definition on every read
        /// rather than cached.
        /// </summary>
        private readonly RangeParameterType _range;
        /// <summary>
        /// The last evaluated units, compared on each Evaluate so UnitsChanged fires only on a real
        /// change.
        /// </summary>
        private string _units;
        private string _unitsOverride;
        #endregion

        public event EventHandler UnitsChanged;

        #region Constructor
        public RangeParameter(RangeParameterType definition, ParamGroup groupDefinition, IParameterGroup ownerGroup, ParameterManager manager)
            : base(definition, groupDefinition, ownerGroup, manager)
        {
            _range = definition;
            InitialiseValue(definition.DefaultValue);
        }
        #endregion

        #region Properties
        public decimal Multiplier => Manager.EvaluateNumber(_range.Multiplier, 1);

        public decimal Divisor => Manager.EvaluateNumber(_range.DisplayDivisor, 1);

        /// <summary>
        /// When set, this overrides DisplayResolution; with resolution "1", multiplier 1 and
        /// divisor 10, raw 1234 shows as "123.4".
        /// </summary>
        private int? _decimalPlaces;

        public int DecimalPlaces
        {
            // An empty resolution gives 0 places, and the cast drops any fraction of an evaluated
            // value.
            get => _decimalPlaces ?? (int)Manager.EvaluateNumber(_range.DisplayResolution, 0);
            set { _decimalPlaces = value; Notify(nameof(DecimalPlaces), nameof(DisplayValue)); }
        }

        public override string Units
        {
            get => _unitsOverride ?? _units ?? string.Empty;
            set
            {
                // Setting null falls back to the evaluated units.
                _unitsOverride = value;
                Notify(nameof(Units));
                UnitsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string DisplayMin => ToDisplay(MinRaw.AsDecimal);

        public string DisplayMax => ToDisplay(MaxRaw.AsDecimal);

        /// <summary>
        /// Where the definition shows "auto" below the minimum: the value one raw step under it.
        /// </summary>
        public bool IsLowerMinimumUsed => _range.ShowAutoOnLowerMinimum;

        /// <summary>
        /// The display value of one raw step below the minimum, e.g. MinRaw 10 with divisor 10 and
        /// no offset gives 0.9.
        /// </summary>
        public ValueWithStatus LowerMinimum => new ValueWithStatus(ScaleToDisplay(MinRaw.AsDecimal - 1));

        public override string DisplayValue
        {
            get
            {
                // A Lua read formula takes precedence and receives the raw value as "value"; its
                // result is shown as returned, without DecimalPlaces.
                var formula = _range.CustomDisplayFormula?.ReadFromDriveFormula;
                if (LuaUtils.ContainsLua(formula))
                    return Manager.EvaluateFormula(formula, ValueRaw.AsDecimal)?.ToString();

                // An int from the format string is scaled like a raw value, a text is shown as is,
                // and anything else falls back to the current raw value.
                return EvaluateFormatString() switch
                {
                    int number => ToDisplay(number),
                    string text => text,
                    _ => ToDisplay(ValueRaw.AsDecimal)
                };
            }
            // FromDisplay gives null when the text does not parse as a number.
            set => SetFromDisplay(FromDisplay(value));
        }
        #endregion

        #region Conversion
        /// <summary>
        /// A signed parameter's 16 bit word above short.MaxValue is negative.
        /// </summary>
        private decimal ScaleToDisplay(decimal raw)
        {
            // For example, raw 65535 becomes -1 and raw 32768 becomes -32768; values above 65535
            // are left as they are.
            if (_range.IsSigned && raw > short.MaxValue && raw <= ushort.MaxValue)
                raw -= ushort.MaxValue + 1;
            return raw * Multiplier / Divisor + _range.Offset;
        }

        private string ToDisplay(decimal raw)
        {
            // Current culture, so the separator follows the UI, e.g. "12,5" under German.
            return ScaleToDisplay(raw).ToString("F" + DecimalPlaces, CultureInfo.CurrentCulture);
        }

        private decimal? FromDisplay(string display)
        {
            // Strips the units first, so a text such as "50 Hz" still parses.
            if (!string.IsNullOrEmpty(Units))
                display = display?.Replace(Units, string.Empty);
            if (!decimal.TryParse(display, NumberStyles.Number, CultureInfo.CurrentCulture, out var value))
                return null;

            var formula = _range.CustomDisplayFormula?.WriteToDriveFormula;
            if (LuaUtils.ContainsLua(formula))
                return Convert.ToDecimal(Manager.EvaluateFormula(formula, value));

            // The inverse of ScaleToDisplay rounded to a whole raw step: display 12.3 with divisor
            // 10, multiplier 1 and no offset gives raw 123.
            return Math.Round((value - _range.Offset) * Divisor / Multiplier);
        }

        protected override bool IsValid(decimal raw)
        {
            // Also accepts the single value below the minimum that stands for "auto".
            return base.IsValid(raw) || (IsLowerMinimumUsed && raw == MinRaw.AsDecimal - 1);
        }
        #endregion

        #region Evaluation
        internal override void Evaluate()
        {
            if (!string.IsNullOrWhiteSpace(_range.ValidRanges))
            {
                var range = Manager.EvaluateRange(_range.ValidRanges)?.Split(':');
                // "100:0" yields max 100 and min 0; if either part fails to parse, the previous
                // range stays.
                if (range?.Length == 2
                    && decimal.TryParse(range[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var max)
                    && decimal.TryParse(range[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var min))
                {
                    // Each limit is assigned only when it differs, so an unchanged range leaves
                    // MaxRaw and MinRaw untouched.
                    if (max != MaxRaw.AsDecimal)
                        MaxRaw = new ValueWithStatus(max);
                    if (min != MinRaw.AsDecimal)
                        MinRaw = new ValueWithStatus(min);
                }
            }

            // Evaluation failures give empty units; UnitsChanged fires here even while an override
            // is in effect.
            var units = Manager.EvaluateUnits(_range.Units);
            if (units != _units)
            {
                _units = units;
                Notify(nameof(Units));
                UnitsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
