/*
 * Models a parameter as a set of bits. The constructor derives the display width from the highest
 * allocated bit and fixes the range. DisplayValue converts between the raw value and a binary
 * string. Each BitValue reads its bit from the owning parameter's current raw value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A parameter read as a set of bits; the display is the binary digits up to the highest
    /// allocated bit, most significant first.
    /// </summary>
    public class BinaryParameter : Parameter
    {
        private readonly int _width;

        #region Constructor
        public BinaryParameter(BinaryParameterType definition, ParamGroup groupDefinition, IParameterGroup ownerGroup, ParameterManager manager)
            : base(definition, groupDefinition, ownerGroup, manager)
        {
            Bits = definition.Allocation.Select(a => (IBitValue)new BitValue(this, a)).ToList();
            // The width is the highest allocated bit plus one, so bits 0, 3 and 5 give 6; with no
            // allocation it is 1.
            _width = definition.Allocation.Select(a => a.Bit + 1).DefaultIfEmpty(1).Max();
            var range = Manager.EvaluateRange(definition.ValidRanges)?.Split(':');
            // Without a two-part range, the max is every width bit set: 63 for width 6. With a
            // range, the first part is taken as the max and the second as the min.
            MaxRaw = new ValueWithStatus(range?.Length == 2 ? decimal.Parse(range[0], CultureInfo.InvariantCulture) : (1L << _width) - 1);
            MinRaw = new ValueWithStatus(range?.Length == 2 ? decimal.Parse(range[1], CultureInfo.InvariantCulture) : 0);
            InitialiseValue(definition.DefaultValue);
        }
        #endregion

        #region Properties
        public IEnumerable<IBitValue> Bits { get; }

        public override string DisplayValue
        {
            // Raw 5 with width 6 shows "000101". PadLeft only pads, so a longer value is shown in
            // full.
            get => Convert.ToString(ValueRaw.AsLong, 2).PadLeft(_width, '0');
            set
            {
                // Blank text, or text with any character other than 0 or 1 after trimming, passes
                // null to SetFromDisplay.
                decimal? raw = null;
                if (!string.IsNullOrWhiteSpace(value) && value.Trim().All(c => c == '0' || c == '1'))
                    raw = Convert.ToInt64(value.Trim(), 2);
                SetFromDisplay(raw);
            }
        }
        #endregion

        /// <summary>
        /// One allocated bit of the backing parameter's value.
        /// </summary>
        private class BitValue : IBitValue
        {
            public BitValue(BinaryParameter parameter, ParameterBitAllocation allocation)
            {
                BackingParameter = parameter;
                Allocation = allocation;
            }

            public ParameterBitAllocation Allocation { get; }
            public IParameter BackingParameter { get; }
            public string Caption => GetText(Allocation.Caption, ((BinaryParameter)BackingParameter).Manager.LanguageCode);
            /// <summary>
            /// Shifts the live raw value right by the bit index and tests the lowest bit. For raw
            /// 5, bit 2 is true and bit 1 is false.
            /// </summary>
            public bool Value => ((BackingParameter.ValueRaw.AsLong >> Allocation.Bit) & 1) == 1;
        }
    }
}
