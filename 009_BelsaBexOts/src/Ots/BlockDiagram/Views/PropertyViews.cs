using System.Collections.Generic;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// A block property for the renderer and the property editor.
    /// </summary>
    public abstract class PropertyView : IPropertyView
    {
        /// <summary>
        /// Longest value text shown on a block.
        /// </summary>
        public const int MaxShownLength = 12;

        protected PropertyView(BlockProperty property) => Property = property;

        public BlockProperty Property { get; }

        public string Name => Property.Name;

        public virtual string LimitedLengthValue =>
            Property.Value.Length > MaxShownLength ? Property.Value.Substring(0, MaxShownLength - 3) + "..." : Property.Value;
    }

    public class DecimalPropertyView : PropertyView
    {
        public DecimalPropertyView(BlockProperty property) : base(property)
        {
        }

        public decimal Value
        {
            get => Property.DecimalValue;
            set => Property.DecimalValue = value;
        }
    }

    /// <summary>
    /// A drive parameter, found by its identifier among the Lua service's parameters.
    /// </summary>
    public class ParameterIdPropertyView : PropertyView
    {
        private readonly ILuaService _luaService;

        public ParameterIdPropertyView(BlockProperty property, ILuaService luaService) : base(property)
        {
            _luaService = luaService;
        }

        public ObjectIdentifier Id
        {
            set => Property.Value = value?.ToString() ?? "";
        }

        public IParameter Parameter
        {
            get
            {
                var id = string.IsNullOrEmpty(Property.Value) ? null : Parameters.Parameter.GetObjectIdFrom(Property.Value);
                return id == null ? null : _luaService?.ParameterManager?.GetParameter(id);
            }
        }

        public string StringValue => Parameter?.DisplayValue ?? "";
    }

    /// <summary>
    /// Lua code that the block runs instead of its library code, with extra globals.
    /// </summary>
    public class LuaPropertyView : PropertyView
    {
        public LuaPropertyView(BlockProperty property) : base(property)
        {
        }

        public string LuaCode
        {
            get => Property.Value;
            set => Property.Value = value;
        }

        public List<LuaParameter> Parameters => Property.LuaParameters;
    }
}
