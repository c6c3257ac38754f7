using System.Collections.Generic;
using System.Linq;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A group of the definition with the parameters built from it.
    /// </summary>
    public class ParameterGroup : IParameterGroup
    {
        private readonly ParamGroup _definition;
        private readonly ParameterManager _manager;

        public ParameterGroup(ParamGroup definition, ParameterManager manager)
        {
            _definition = definition;
            _manager = manager;
        }

        public int GroupNumber => _definition.GroupNumber;

        public string Description => Parameter.GetText(_definition.Description, _manager.LanguageCode);

        public bool IsVisible => _manager.EvaluateCondition(_definition.IsVisible);

        public List<IParameter> Parameters { get; } = new List<IParameter>();

        IEnumerable<IParameter> IParameterGroup.Parameters => Parameters;

        /// <summary>
        /// Whether a writable parameter of the group holds other than its factory default.
        /// </summary>
        public bool CheckForChangesToDefaults() => Parameters.Any(p => !p.IsReadOnly && !p.IsFactoryDefault);

        public override string ToString() => Description;
    }
}
