using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BelsaBex.Antlr;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using ParameterType = BelsaBex.UserFiles.OTP.ParameterType;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// Base of the parameter kinds: identity, texts, raw values and state from the definition.
    /// It also answers the legacy display expressions (CURRENT, MAX, MIN, BOUNDARY, SYMBOL, LOOKUP).
    /// </summary>
    public abstract class Parameter : IParameter, IParamFormatEvaluator
    {
        #region Fields
        protected readonly ParameterType Definition;
        protected readonly ParameterManager Manager;
        private readonly ParamGroup _groupDefinition;
        private ValueWithStatus _valueRaw;
        private ValueWithStatus _minRaw;
        private ValueWithStatus _maxRaw;
        private ValueWithStatus _factoryDefaultRaw;
        private ValueWithStatus _userDefaultRaw;
        private bool _writeRequired;
        private bool _isUserFavorite;
        private string _userDescription = string.Empty;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised whenever the raw value changes.
        /// </summary>
        public event EventHandler OnValueChanged;
        #endregion

        #region Constructor
        protected Parameter(ParameterType definition, ParamGroup groupDefinition, IParameterGroup ownerGroup, ParameterManager manager)
        {
            Definition = definition;
            _groupDefinition = groupDefinition;
            OwnerGroup = ownerGroup;
            Manager = manager;

            if (definition.PUID != int.MaxValue)
            {
                BulkTransferUid = new ParameterUid((ushort)definition.PUID, (ushort)definition.PUIDSubIndex);
                ObjectId = BulkTransferUid;
            }
            else
            {
                ObjectId = new IdlParameterObject(groupDefinition.GroupNumber, definition.ParameterNumber, definition.SubIndex);
            }

            ParameterId = groupDefinition.IdDisplay switch
            {
                ParameterIdDisplay.Custom => definition.ParameterNumberDisplay,
                ParameterIdDisplay.Parameter => $"P-{definition.ParameterNumber:00}",
                _ => $"P{groupDefinition.GroupNumber}-{definition.ParameterNumber:00}"
            };
            DisplayFormat = Enum.TryParse(definition.DisplayFormat, true, out ParameterDisplayFormat format) ? format : ParameterDisplayFormat.Normal;
            DataType = Enum.TryParse(definition.DataType, true, out DataType dataType) ? dataType : DataType.Unknown;
        }
        #endregion

        #region Identity
        public ObjectIdentifier ObjectId { get; }
        public string ParameterId { get; }
        public int GroupNumber => _groupDefinition.GroupNumber;
        public int ParameterNumber => Definition.ParameterNumber;
        public int SubIndex => Definition.SubIndex;
        public ParameterUid BulkTransferUid { get; }

        /// <summary>
        /// The name the definition gives this parameter's use, e.g. "Address"; also its Lua global.
        /// </summary>
        public string ParameterUseId => Definition.ParameterUseId;

        /// <summary>
        /// Reads "P1-01" or "P1-01.2" as group, number and sub-index, and "PUID - 101" or
        /// "PUID - 101-2" as a unique id; null for any other text.
        /// </summary>
        public static ObjectIdentifier GetObjectIdFrom(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var match = Regex.Match(text.Trim(), @"^P(\d+)-(\d+)(?:\.(\d+))?$", RegexOptions.IgnoreCase);
            if (match.Success)
                return new IdlParameterObject(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value),
                    match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0);
            match = Regex.Match(text.Trim(), @"^PUID\s*-\s*(\d+)(?:-(\d+))?$", RegexOptions.IgnoreCase);
            if (match.Success)
                return new ParameterUid(ushort.Parse(match.Groups[1].Value),
                    match.Groups[2].Success ? ushort.Parse(match.Groups[2].Value) : (ushort)0);
            return null;
        }
        #endregion

        #region Text
        public string Description => GetText(Definition.ShortDescription, Manager.LanguageCode);

        public string UserDescription
        {
            get => _userDescription;
            set { _userDescription = value; Notify(nameof(UserDescription)); }
        }

        public string ToolTip => GetText(Definition.LongDescription, Manager.LanguageCode);

        public string Name => ParameterId;

        public string HelpDescription => ToolTip;

        public string MetaDescription => null;

        public string MenuPath => null;

        public virtual string Units { get; set; } = string.Empty;

        public ParameterDisplayFormat DisplayFormat { get; }

        public DataType DataType { get; }

        /// <summary>
        /// The text in the language given, or else the current UI language; else English, else the
        /// first given.
        /// </summary>
        internal static string GetText(List<Text> texts, string language = null)
        {
            language ??= CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return (texts.FirstOrDefault(t => t.LanguageCode == language)
                    ?? texts.FirstOrDefault(t => t.LanguageCode == "en")
                    ?? texts.FirstOrDefault())?.Value ?? string.Empty;
        }
        #endregion

        #region Values
        public abstract string DisplayValue { get; set; }

        public string ValueString => DisplayValue;

        public ValueWithStatus ValueRaw
        {
            get => _valueRaw;
            set
            {
                var changed = _valueRaw.AsDecimal != value.AsDecimal;
                _valueRaw = value;
                Notify(nameof(ValueRaw), nameof(DisplayValue), nameof(ValueString), nameof(IsFactoryDefault), nameof(IsUserDefault));
                if (changed)
                {
                    OnValueChanged?.Invoke(this, EventArgs.Empty);
                    Manager.OnParameterValueChanged(this);
                }
            }
        }

        public ValueWithStatus MinRaw
        {
            get => _minRaw;
            set { _minRaw = value; Notify(nameof(MinRaw)); }
        }

        public ValueWithStatus MaxRaw
        {
            get => _maxRaw;
            set { _maxRaw = value; Notify(nameof(MaxRaw)); }
        }

        public ValueWithStatus FactoryDefaultRaw
        {
            get => _factoryDefaultRaw;
            set { _factoryDefaultRaw = value; Notify(nameof(FactoryDefaultRaw), nameof(IsFactoryDefault)); }
        }

        public ValueWithStatus UserDefaultRaw
        {
            get => _userDefaultRaw;
            set { _userDefaultRaw = value; Notify(nameof(UserDefaultRaw), nameof(IsUserDefault)); }
        }

        /// <summary>
        /// The legacy display fields a drive or file reports with the value.
        /// </summary>
        public int Boundary { get; set; }
        public int Symbol { get; set; }

        /// <summary>
        /// Sets a raw value that the parameter accepts and marks it for writing; false leaves the
        /// value unchanged.
        /// </summary>
        public bool TrySetRaw(decimal raw)
        {
            if (!IsValid(raw))
                return false;
            ValueRaw = new ValueWithStatus(raw);
            WriteRequired = true;
            return true;
        }

        protected virtual bool IsValid(decimal raw) => raw >= MinRaw.AsDecimal && raw <= MaxRaw.AsDecimal;

        /// <summary>
        /// For the DisplayValue setters: a value that did not parse or was refused still raises the
        /// change, so views show the value that stands.
        /// </summary>
        protected void SetFromDisplay(decimal? raw)
        {
            if (raw == null || !TrySetRaw(raw.Value))
                Notify(nameof(DisplayValue));
        }

        /// <summary>
        /// Starts at the definition's default, which is also the user default until a drive or file
        /// gives one.
        /// </summary>
        internal void InitialiseValue(string defaultValue)
        {
            _factoryDefaultRaw = new ValueWithStatus(Manager.EvaluateNumber(defaultValue, 0));
            _userDefaultRaw = _factoryDefaultRaw;
            _valueRaw = _factoryDefaultRaw;
        }

        /// <summary>
        /// Re-evaluates what the definition computes from other parameters (ranges, units).
        /// </summary>
        internal virtual void Evaluate()
        {
        }
        #endregion

        #region State
        public bool IsReadOnly => Definition.IsReadOnly || _groupDefinition.IsReadOnly;

        public bool IsVisible => Manager.EvaluateCondition(Definition.IsVisible);

        internal bool IsVisibilityCodeDefinition => Definition.IsVisibilityCodeDefinition;

        public bool IsUserFavorite
        {
            get => _isUserFavorite;
            set { _isUserFavorite = value; Notify(nameof(IsUserFavorite)); }
        }

        public bool IsFactoryDefault => ValueRaw.AsDecimal == FactoryDefaultRaw.AsDecimal;

        public bool IsUserDefault => ValueRaw.AsDecimal == UserDefaultRaw.AsDecimal;

        public bool IsEditing { get; set; }

        public bool WriteRequired
        {
            get => _writeRequired;
            set { _writeRequired = value; Notify(nameof(WriteRequired)); }
        }

        public IParameterGroup OwnerGroup { get; }

        public IDevice Device => Manager.Device;

        public string ColourString { get; set; }

        public bool? IsAffectedByVddMinimum => null;
        #endregion

        #region Methods
        public void SetParameterToDefault(bool isUserDefault, bool writeRequired)
        {
            ValueRaw = isUserDefault ? UserDefaultRaw : FactoryDefaultRaw;
            if (writeRequired)
                WriteRequired = true;
        }

        public IParameter Clone()
        {
            var clone = (Parameter)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.OnValueChanged = null;
            return clone;
        }

        public bool Equals(IParameter other)
        {
            return other != null && ObjectId == other.ObjectId && ValueRaw.AsDecimal == other.ValueRaw.AsDecimal;
        }

        /// <summary>
        /// Every property is announced anew, since the texts are now in another language.
        /// </summary>
        internal void OnLanguageChanged() => Notify(string.Empty);

        protected void Notify(params string[] names)
        {
            foreach (var name in names)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString() => $"{ParameterId} {Description}";
        #endregion

        #region Legacy display expressions
        /// <summary>
        /// The display text from FormatDisplay.FormatString through Lua or the legacy display
        /// grammar; null when there is no format string or it fails.
        /// </summary>
        protected object EvaluateFormatString()
        {
            var text = Definition.FormatDisplay?.FormatString;
            return string.IsNullOrWhiteSpace(text) ? null : Manager.EvaluateDisplay(text, this);
        }

        public virtual int GetCurrentValue(int subIndex) => ValueRaw.AsInt;
        public int GetMax(int subIndex) => MaxRaw.AsInt;
        public int GetMin(int subIndex) => MinRaw.AsInt;
        public int GetBoundary(int subIndex) => Boundary;
        public int GetSymbol(int subIndex) => Symbol;

        public string Lookup(int lookupIndex)
        {
            return Definition.FormatDisplay?.Lookup?.LookupEntry?.FirstOrDefault(e => e.Key == lookupIndex)?.Text ?? lookupIndex.ToString();
        }

        public int GetAbsResult(int val) => Math.Abs(val);
        public int DriveCode => Manager.DriveCode;
        public string DriveDescription => Manager.DriveDescription;

        /// <summary>
        /// The definition's display format; a dashboard shows its format string's value.
        /// </summary>
        public DisplayFormatSpecification FormatDisplay => Definition.FormatDisplay;

        /// <summary>
        /// A monitor expression on this parameter: a { } formula through Lua, else the legacy
        /// monitor grammar.
        /// </summary>
        internal object EvaluateMonitor(string text)
        {
            return LuaUtils.ContainsLua(text) ? Manager.EvaluateFormula(text, ValueRaw.AsDecimal) : new MonitorExpressionProcessor().Process(this, text);
        }
        #endregion
    }
}
