using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A parameter whose value is one of the definition's options, shown by the option text.
    /// </summary>
    public class ListParameter : Parameter
    {
        private readonly ListParameterType _list;

        #region Constructor
        public ListParameter(ListParameterType definition, ParamGroup groupDefinition, IParameterGroup ownerGroup, ParameterManager manager)
            : base(definition, groupDefinition, ownerGroup, manager)
        {
            _list = definition;
            // With no options, min and max are both 0.
            var values = (definition.Options ?? new ListOptionType[0]).Select(o => o.OptionValue).DefaultIfEmpty(0).ToList();
            MinRaw = new ValueWithStatus(values.Min());
            MaxRaw = new ValueWithStatus(values.Max());
            InitialiseValue(definition.DefaultValue);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The texts of the options whose condition holds.
        /// </summary>
        public IEnumerable<string> Options => AvailableOptions.Select(o => GetText(o.OptionText, Manager.LanguageCode)).ToList();

        /// <summary>
        /// An option without a condition is always available. Conditions are evaluated on each
        /// read, so the set follows other parameter values.
        /// </summary>
        private IEnumerable<ListOptionType> AvailableOptions =>
            (_list.Options ?? new ListOptionType[0]).Where(o => string.IsNullOrWhiteSpace(o.Condition) || Manager.EvaluateCondition(o.Condition));

        public override string DisplayValue
        {
            get
            {
                // The lookup covers all options, so a value whose option condition fails still
                // shows its text. A value with no option shows the number.
                var option = _list.Options?.FirstOrDefault(o => o.OptionValue == ValueRaw.AsInt);
                return option != null ? GetText(option.OptionText, Manager.LanguageCode) : ValueRaw.AsInt.ToString();
            }
            set
            {
                // Only available options are matched, by exact text in the current language. No
                // match passes null.
                var option = AvailableOptions.FirstOrDefault(o => GetText(o.OptionText, Manager.LanguageCode) == value);
                SetFromDisplay(option?.OptionValue);
            }
        }
        #endregion

        /// <summary>
        /// Valid only when an available option has the value. The min and max are not consulted.
        /// </summary>
        protected override bool IsValid(decimal raw) => AvailableOptions.Any(o => o.OptionValue == raw);
    }
}
