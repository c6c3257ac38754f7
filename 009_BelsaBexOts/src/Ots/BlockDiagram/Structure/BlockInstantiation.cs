using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Services;
using MoonSharp.Interpreter;
using DataType = MoonSharp.Interpreter.DataType;

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// One block placed on a diagram (or shown in the palette): its pins with their values, its
    /// property values and where it sits.
    /// </summary>
    public class BlockInstantiation
    {
        public BlockInstantiation(SimpleBlock block, Position position, ILuaService luaService)
        {
            Definition = block;
            Position = position;
            LuaService = luaService;
            ConnectionPoints = block.Pins.Select(p => new ConnectionPoint(this, p)).ToList();
            Properties = block.Properties.Select(p => new BlockProperty(p)).ToList();
        }

        public SimpleBlock Definition { get; }

        public ILuaService LuaService { get; }

        public Position Position { get; set; }

        public int Id { get; set; }

        public int SequenceNumber { get; set; }

        public bool IsFlipped { get; set; }

        public string Description { get; set; } = "";

        public string Name => Definition.Name;

        public BlockType Type => Definition.Type;

        public bool IsSwitch => Definition.IsSwitch;

        public List<ConnectionPoint> ConnectionPoints { get; }

        public List<BlockProperty> Properties { get; }

        public IEnumerable<ConnectionPoint> Inputs => ConnectionPoints.Where(p => p.Direction == SignalDirection.In);

        public IEnumerable<ConnectionPoint> Outputs => ConnectionPoints.Where(p => p.Direction == SignalDirection.Out);

        /// <summary>
        /// Sets the outputs from the inputs and properties. Script errors are thrown as MoonSharp
        /// InterpreterException.
        /// </summary>
        public void Evaluate()
        {
            var outputs = Outputs.ToList();
            var luaProperty = Properties.FirstOrDefault(p => p.Kind == PropertyKind.Lua && !string.IsNullOrWhiteSpace(p.Value));
            var code = luaProperty?.Value ?? Definition.LuaCode;
            if (!string.IsNullOrWhiteSpace(code))
            {
                var globals = new Dictionary<string, object>();
                foreach (var parameter in luaProperty?.LuaParameters ?? new List<LuaParameter>())
                {
                    globals[parameter.Name] = parameter.Value;
                }

                foreach (var input in Inputs)
                {
                    globals[input.Name] = ValueOf(input);
                }

                globals["Inputs"] = Inputs.Select(ValueOf).ToList();

                foreach (var property in Properties.Where(p => p.Kind == PropertyKind.Decimal))
                {
                    globals[property.Name] = (double)property.DecimalValue;
                }

                var result = LuaService.RunLuaCode<DynValue>(code, globals);
                var values = result.Type == DataType.Tuple ? result.Tuple : new[] { result };
                for (var i = 0; i < outputs.Count && i < values.Length; i++)
                {
                    outputs[i].Value = values[i].Type == DataType.Boolean
                        ? new ValueWithStatus(values[i].Boolean)
                        : new ValueWithStatus((decimal)values[i].CastToNumber().GetValueOrDefault());
                }
            }
            else
            {
                var decimalProperty = Properties.FirstOrDefault(p => p.Kind == PropertyKind.Decimal);
                var source = decimalProperty != null ? new ValueWithStatus(decimalProperty.DecimalValue) : Inputs.FirstOrDefault()?.Value;
                if (source.HasValue)
                {
                    outputs.ForEach(o => o.Value = source.Value);
                }
            }
        }

        private static object ValueOf(ConnectionPoint input) =>
            input.SignalType == SignalType.Logic ? input.Value.AsBool : (object)(double)input.Value.Value;

        /// <summary>
        /// Gives the block this many inputs, between its defined ones and MaxInputs: added inputs
        /// follow the last defined one, with its signal and the next letters of its name.
        /// </summary>
        /// <returns>The inputs removed.</returns>
        public List<ConnectionPoint> SetInputCount(int count)
        {
            var defined = Definition.Pins.Where(p => p.Direction == SignalDirection.In).ToList();
            count = defined.Count == 0 ? 0 : Math.Max(defined.Count, Math.Min(Definition.MaxInputs, count));
            var removed = Inputs.Skip(count).ToList();
            removed.ForEach(p => ConnectionPoints.Remove(p));
            for (var added = Inputs.Count() - defined.Count + 1; Inputs.Count() < count; added++)
            {
                var pin = new PinDefinition { Name = ((char)(defined.Last().Name[0] + added)).ToString(), Direction = SignalDirection.In, Signal = defined.Last().Signal };
                ConnectionPoints.Insert(ConnectionPoints.IndexOf(Inputs.Last()) + 1, new ConnectionPoint(this, pin));
            }

            return removed;
        }
    }

    /// <summary>
    /// A pin of a placed block and the value on it.
    /// </summary>
    public class ConnectionPoint
    {
        private ValueWithStatus _value = ValueWithStatus.False;

        public ConnectionPoint(BlockInstantiation block, PinDefinition pin)
        {
            Block = block;
            Name = pin.Name;
            Direction = pin.Direction;
            SignalType = pin.Signal;
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// The owning block; null for an internal connector's point.
        /// </summary>
        public BlockInstantiation Block { get; }

        public string Name { get; }

        /// <summary>
        /// Set for an internal connector's point when it is joined.
        /// </summary>
        public SignalDirection Direction { get; internal set; }

        public SignalType SignalType { get; internal set; }

        public bool IsIntentionallyUnconnected { get; set; }

        public ValueWithStatus Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// A property value of a placed block, kept as text.
    /// </summary>
    public class BlockProperty
    {
        public BlockProperty(PropertyDefinition definition)
        {
            Name = definition.Name;
            Kind = definition.Kind;
            Value = definition.Value;
        }

        public event EventHandler ValueChanged;

        public string Name { get; }

        public PropertyKind Kind { get; }

        /// <summary>
        /// For a Lua property: extra globals for its code.
        /// </summary>
        public List<LuaParameter> LuaParameters { get; } = new List<LuaParameter>();

        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public decimal DecimalValue
        {
            get => decimal.TryParse(Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0;
            set => Value = value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// A named number that a block's Lua code reads as a global.
    /// </summary>
    public class LuaParameter
    {
        [System.Xml.Serialization.XmlAttribute] public string Name { get; set; } = "";
        [System.Xml.Serialization.XmlAttribute] public double Value { get; set; }
    }
}
