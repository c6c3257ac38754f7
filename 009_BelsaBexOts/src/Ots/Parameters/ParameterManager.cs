using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// The parameters of one drive, built from its definition. Definition texts are evaluated
    /// here: { } formulas through the Lua service, legacy expressions through 008's grammars.
    /// </summary>
    public class ParameterManager : IParameterManager
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<ParameterManager>();
        private readonly List<ParameterGroup> _groups = new List<ParameterGroup>();
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private readonly Dictionary<ObjectIdentifier, Parameter> _byObjectId = new Dictionary<ObjectIdentifier, Parameter>();
        private readonly ParameterExpressionProcessor _expressions;
        private bool _initialised;
        #endregion

        #region Events
        public event EventHandler<ObjectIdentifier> ParameterValueChanged;
        public event EventHandler VisibilityParameterValueChanged;
        #endregion

        #region Constructor
        /// <param name="definition">The drive's definition from the database.</param>
        /// <param name="rating">The drive's rating; legacy expressions read its power unit and code.</param>
        /// <param name="luaService">Runs the { } formulas; it is given these parameters as globals.</param>
        public ParameterManager(OptiDriveDefinition definition, Rating rating, ILuaService luaService)
        {
            Definition = definition;
            Rating = rating;
            LuaService = luaService;
            if (luaService != null)
                luaService.ParameterManager = this;
            _expressions = new ParameterExpressionProcessor(this);

            foreach (var groupDefinition in definition.ParameterDefinition?.ParameterSet ?? new ParamGroup[0])
            {
                var group = new ParameterGroup(groupDefinition, this);
                foreach (var item in groupDefinition.Items)
                {
                    Parameter parameter = item switch
                    {
                        RangeParameterType range when string.Equals(range.DisplayFormat, nameof(ParameterDisplayFormat.IpAddress), StringComparison.OrdinalIgnoreCase) => new IPAddressParameter(range, groupDefinition, group, this),
                        RangeParameterType range => new RangeParameter(range, groupDefinition, group, this),
                        ListParameterType list => new ListParameter(list, groupDefinition, group, this),
                        BinaryParameterType binary => new BinaryParameter(binary, groupDefinition, group, this),
                        LogParameterType log => new LogParameter(log, groupDefinition, group, this),
                        CompositeParameterType composite => new CompositeParameter(composite, groupDefinition, group, this),
                        _ => null
                    };
                    if (parameter == null)
                    {
                        Log.LogWarning("Parameter kind {Kind} of {Group}-{Number} is not supported", item.GetType().Name, groupDefinition.GroupNumber, item.ParameterNumber);
                        continue;
                    }
                    group.Parameters.Add(parameter);
                    _parameters.Add(parameter);
                    _byObjectId[parameter.ObjectId] = parameter;
                    if (item.ParameterNumber >= 0)
                        _byObjectId.TryAdd(new IdlParameterObject(groupDefinition.GroupNumber, item.ParameterNumber, item.SubIndex), parameter);
                    if (parameter is LogParameter logParameter)
                    {
                        foreach (var subIndex in logParameter.SubIndexs)
                            _byObjectId.TryAdd(subIndex, parameter);
                    }
                }
                _groups.Add(group);
            }
            _initialised = true;
            EvaluateAll();
        }
        #endregion

        #region Properties
        public OptiDriveDefinition Definition { get; }

        public Rating Rating { get; }

        public ILuaService LuaService { get; }

        /// <summary>
        /// The drive or option these parameters belong to.
        /// </summary>
        public IDevice Device { get; internal set; }

        /// <summary>
        /// The language the definition's texts are shown in; null for the current UI language.
        /// </summary>
        public string LanguageCode { get; private set; }

        public IEnumerable<IParameter> Parameters => _parameters;

        public bool HasParametersChanged => _parameters.Any(p => p.WriteRequired);

        internal int DriveCode => Definition.DriveIdCode;

        internal string DriveDescription => Definition.DriveInformationDefinition?.DriveInfos.FirstOrDefault()?.DriveTypeName ?? string.Empty;
        #endregion

        #region Lookups
        public IParameter GetParameter(string parameterUseId)
        {
            return _parameters.FirstOrDefault(p => p.ParameterUseId == parameterUseId);
        }

        public IParameter GetParameter(ObjectIdentifier objectId)
        {
            return objectId != null && _byObjectId.TryGetValue(objectId, out var parameter) ? parameter : null;
        }

        /// <summary>
        /// By the unique id of a bulk transfer (PUID).
        /// </summary>
        public IParameter GetParameter(ushort uniqueId) => GetParameter(new ParameterUid(uniqueId, 0));

        public IParameter FindDriveParameterById(string parameterId)
        {
            return _parameters.FirstOrDefault(p => p.ParameterId == parameterId);
        }

        public IEnumerable<IParameterGroup> GetAllParameterGroups() => _groups;

        public IEnumerable<IParameter> GetNonMatchingParameters(IParameterManager other)
        {
            return _parameters.Where(p => !p.IsReadOnly)
                .Where(p => other.GetParameter(p.ObjectId) is IParameter o && o.ValueRaw.AsDecimal != p.ValueRaw.AsDecimal)
                .ToList();
        }
        #endregion

        #region Changes
        public void CancelWriteRequests()
        {
            foreach (var parameter in _parameters)
                parameter.WriteRequired = false;
        }

        public void UpdateParametersFromFile(ParameterFile parameterFile)
        {
            foreach (var item in parameterFile.Parameters.Items)
            {
                if (FindDriveParameterById(item.Id) is not Parameter parameter)
                {
                    Log.LogWarning("Parameter {Id} of the file is not in this drive's set", item.Id);
                    continue;
                }
                parameter.UserDescription = item.UserDescription;
                switch (item)
                {
                    case Param param:
                        parameter.Boundary = (int)param.Boundary;
                        parameter.Symbol = (int)param.Symbol;
                        parameter.UserDefaultRaw = new ValueWithStatus(param.UserDefault);
                        parameter.ValueRaw = new ValueWithStatus(param.Value);
                        break;
                    case LogParam logParam when parameter is LogParameter log:
                        for (var i = 0; i < Math.Min(log.SubValues.Length, logParam.SubParams.Count); i++)
                            log.SubValues[i] = new ValueWithStatus(logParam.SubParams[i].Value);
                        parameter.ValueRaw = log.SubValues.FirstOrDefault();
                        break;
                }
            }
        }

        /// <summary>
        /// Called by a parameter whose value changed: ranges and units that depend on it are
        /// evaluated again, then the change is announced.
        /// </summary>
        internal void OnParameterValueChanged(Parameter parameter)
        {
            if (!_initialised)
                return;
            EvaluateAll();
            ParameterValueChanged?.Invoke(this, parameter.ObjectId);
            if (parameter.IsVisibilityCodeDefinition)
                VisibilityParameterValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The texts are taken in the language from now on, e.g. "de"; every parameter announces
        /// its texts anew.
        /// </summary>
        public void UpdateLanguage(string languageCode)
        {
            LanguageCode = languageCode;
            foreach (var parameter in _parameters)
                parameter.OnLanguageChanged();
        }

        private void EvaluateAll()
        {
            foreach (var parameter in _parameters)
                parameter.Evaluate();
        }
        #endregion

        #region Expressions
        /// <summary>
        /// A condition: empty is true, then true/false, a { } formula, or a legacy condition.
        /// </summary>
        internal bool EvaluateCondition(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return true;
            if (bool.TryParse(text.Trim(), out var value))
                return value;
            return Evaluate(text, () => LuaUtils.ContainsLua(text) ? LuaService.GetBoolFromLuaCode(text) : _expressions.ProcessConditionAntlr(text), true);
        }

        /// <summary>
        /// A number: empty gives the fallback, then plain numbers, { } formulas, legacy expressions.
        /// </summary>
        internal decimal EvaluateNumber(string text, decimal fallback)
        {
            if (string.IsNullOrWhiteSpace(text))
                return fallback;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                return value;
            return Evaluate(text, () => LuaUtils.ContainsLua(text) ? (decimal)LuaService.GetDoubleFromLuaCode(text) : _expressions.ProcessParamAntlr(text), fallback);
        }

        /// <summary>
        /// A raw range "max:min", given as such, by a { } formula, or by a legacy range selection.
        /// </summary>
        internal string EvaluateRange(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || Regex.IsMatch(text, @"^\s*-?[\d.]+\s*:\s*-?[\d.]+\s*$"))
                return text?.Replace(" ", string.Empty);
            return Evaluate(text, () => LuaUtils.ContainsLua(text) ? LuaService.GetStringFromLuaCode(text) : _expressions.ProcessRangeSelectionAntlr(text), null);
        }

        /// <summary>
        /// Units: plain text, a { } formula, or a legacy unit selection.
        /// </summary>
        internal string EvaluateUnits(string text)
        {
            if (LuaUtils.ContainsLua(text))
                return Evaluate(text, () => LuaService.GetStringFromLuaCode(text), string.Empty);
            if (ParameterExpressionProcessor.IsUnitSelection(text))
                return Evaluate(text, () => _expressions.ProcessUnitSelectionAntlr(text), string.Empty);
            return text ?? string.Empty;
        }

        /// <summary>
        /// A display format: a { } formula run with the raw value as "value", or a legacy display
        /// expression answered by the parameter; gives a number or a text.
        /// </summary>
        internal object EvaluateDisplay(string text, Parameter parameter)
        {
            if (LuaUtils.ContainsLua(text))
                return EvaluateFormula(text, parameter.ValueRaw.AsDecimal);
            return Evaluate(text, () => _expressions.ProcessParamDisplayAntlr(text, parameter), null);
        }

        /// <summary>
        /// A { } formula with the given value as the global "value".
        /// </summary>
        internal object EvaluateFormula(string text, decimal value)
        {
            return Evaluate(text, () => LuaService.RunLuaCode<object>(text, new Dictionary<string, object> { ["value"] = (double)value }), null);
        }

        private T Evaluate<T>(string text, Func<T> evaluate, T fallback)
        {
            try
            {
                return evaluate();
            }
            catch (Exception e)
            {
                Log.LogError(e, "Could not evaluate {Text}", text);
                return fallback;
            }
        }
        #endregion
    }
}
