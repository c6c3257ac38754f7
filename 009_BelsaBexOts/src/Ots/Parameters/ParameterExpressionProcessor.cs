using System.Text.RegularExpressions;
using BelsaBex.Antlr;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// Answers the legacy grammars' parameter references from a drive's parameters: a reference
    /// names a parameter by group and number and one of its values by the modifier.
    /// </summary>
    internal class ParameterExpressionProcessor : AntlrProcessor
    {
        private readonly ParameterManager _manager;

        public ParameterExpressionProcessor(ParameterManager manager)
        {
            _manager = manager;
        }

        public override string DriveDescription => _manager.DriveDescription;

        public override int DriveCode => _manager.DriveCode;

        public override int DriveSubCode => _manager.Rating?.Code ?? 0;

        /// <summary>
        /// The whole number part of the rated power.
        /// </summary>
        public override int DrivePower => (int)(_manager.Rating?.Power ?? 0);

        public override bool IsKw() => _manager.Rating == null || _manager.Rating.PowerUnit == UserFiles.PowerUnitXml.Kw;

        /// <summary>
        /// A value of the parameter; 0 for a parameter the drive does not have.
        /// </summary>
        public override int ParamValue(int group, int param, string modifier)
        {
            if (_manager.GetParameter(new IdlParameterObject(group, param)) is not Parameter parameter)
                return 0;
            var range = parameter as RangeParameter;
            return modifier switch
            {
                Default => parameter.FactoryDefaultRaw.AsInt,
                Min => parameter.MinRaw.AsInt,
                Max => parameter.MaxRaw.AsInt,
                Multiplier => (int)(range?.Multiplier ?? 1),
                DisplayDivisor => (int)(range?.Divisor ?? 1),
                _ => parameter.ValueRaw.AsInt
            };
        }

        public override void SetParamValue(int group, int param, string modifier, int value)
        {
            if (_manager.GetParameter(new IdlParameterObject(group, param)) is not Parameter parameter)
                return;
            switch (modifier)
            {
                case Default:
                    parameter.FactoryDefaultRaw = new ValueWithStatus(value);
                    break;
                case Min:
                    parameter.MinRaw = new ValueWithStatus(value);
                    break;
                case Max:
                    parameter.MaxRaw = new ValueWithStatus(value);
                    break;
                default:
                    parameter.ValueRaw = new ValueWithStatus(value);
                    break;
            }
        }

        public override void SetParamValue(int group, int param, string modifier, string value)
        {
            if (modifier == Units && _manager.GetParameter(new IdlParameterObject(group, param)) is Parameter parameter)
                parameter.Units = value;
        }

        /// <summary>
        /// Whether units text is a legacy unit selection, IF (condition) units ELSE units, rather
        /// than plain units.
        /// </summary>
        internal static bool IsUnitSelection(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && Regex.IsMatch(text, @"^\s*IF\s*\(");
        }
    }
}
