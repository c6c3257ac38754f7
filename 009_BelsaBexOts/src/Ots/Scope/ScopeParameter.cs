using System;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// A drive parameter recorded on a scope channel of a generation 3 drive, which names it as
    /// 100 * group + parameter. Made from a name alone it is the "off" channel.
    /// </summary>
    public class ScopeParameter : IScopeChannel
    {
        #region Constructors
        public ScopeParameter(string name)
        {
            Name = name;
            Description = name;
        }

        public ScopeParameter(IParameter parameter)
        {
            BackingParameter = parameter;
            Id = parameter.ObjectId;
            Index = GetIndex(parameter);
            Uid = parameter.ParameterId;
            Name = parameter.Description;
            Description = $"{parameter.ParameterId} {parameter.Description}";
            Units = parameter.Units ?? string.Empty;
            DecimalPlaces = parameter.ValueRaw.Value.Scale;
            Minimum = parameter.MinRaw;
            Maximum = parameter.MaxRaw;
            Default = parameter.FactoryDefaultRaw;
        }
        #endregion

        #region Properties
        public IParameter BackingParameter { get; }

        public ObjectIdentifier Id { get; }

        public string Uid { get; } = string.Empty;

        public int Index { get; }

        public int Bit { get; set; }

        public string Name { get; }

        public string Description { get; }

        public string Units { get; set; } = string.Empty;

        public int DecimalPlaces { get; set; }

        public double Minimum { get; }

        public double Maximum { get; }

        public double Default { get; }

        public double Scale { get; } = 1;

        public bool ForceValueToBeSigned { get; set; }
        #endregion

        /// <summary>
        /// The drive sends the value scaled already; only a 16 bit value to be read as signed is
        /// changed.
        /// </summary>
        public double GetTrueValue(double value)
        {
            if (ForceValueToBeSigned && value > short.MaxValue && value <= ushort.MaxValue)
            {
                return value - (ushort.MaxValue + 1);
            }
            return value;
        }

        public static ushort GetIndex(IParameter parameter) => parameter is Parameter p ? (ushort)(p.GroupNumber * 100 + p.ParameterNumber) : GetIndex(parameter.ObjectId);

        public static ushort GetIndex(ObjectIdentifier id) => id is IdlParameterObject idl ? (ushort)(idl.Group * 100 + idl.Parameter) : (ushort)0;

        public override string ToString() => string.IsNullOrEmpty(Uid) ? Name : $"{Uid} {Name}";
    }
}
