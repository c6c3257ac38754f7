using System.Globalization;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// Several fields packed into one value, each at its bit shift and width; a list field shows
    /// its option's text, the others their number. Entered as the whole value.
    /// </summary>
    public class CompositeParameter : Parameter
    {
        #region Fields
        private readonly CompositeParameterComponentType[] _components;
        #endregion

        #region Constructor
        public CompositeParameter(CompositeParameterType definition, ParamGroup groupDefinition, IParameterGroup ownerGroup, ParameterManager manager)
            : base(definition, groupDefinition, ownerGroup, manager)
        {
            _components = definition.Components ?? new CompositeParameterComponentType[0];
            var bits = _components.Select(c => c.BitShift + c.BitWidth).DefaultIfEmpty(32).Max();
            MinRaw = new ValueWithStatus(0m);
            MaxRaw = new ValueWithStatus((decimal)((1L << bits) - 1));
            InitialiseValue(string.Empty);
        }
        #endregion

        /// <summary>
        /// "field: value" for each field, separated by commas.
        /// </summary>
        public override string DisplayValue
        {
            get => string.Join(", ", _components.Select(c => $"{GetText(c.Item?.ShortDescription ?? new(), Manager.LanguageCode)}: {FieldText(c)}"));
            set => SetFromDisplay(decimal.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out var raw) ? raw : null);
        }

        private string FieldText(CompositeParameterComponentType component)
        {
            var field = (int)((ValueRaw.AsLong >> component.BitShift) & ((1L << component.BitWidth) - 1));
            var option = (component.Item as ListParameterType)?.Options?.FirstOrDefault(o => o.OptionValue == field);
            return option != null ? GetText(option.OptionText, Manager.LanguageCode) : field.ToString(CultureInfo.CurrentCulture);
        }
    }
}
