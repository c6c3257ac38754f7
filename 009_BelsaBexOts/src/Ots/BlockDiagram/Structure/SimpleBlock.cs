using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// A block as the library defines it: its pins, properties, symbol and behaviour. Blocks with
    /// Lua code compute their outputs from it (inputs and properties are globals by name, the
    /// inputs in order also as the table Inputs; the code returns one value per output); a block
    /// without code passes its first property, or else its first input, to its outputs.
    /// </summary>
    public class SimpleBlock
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public BlockType Type { get; set; }
        [XmlAttribute] public string Description { get; set; } = "";
        [XmlAttribute] public double Width { get; set; } = 60;
        [XmlAttribute] public double Height { get; set; } = 40;
        [XmlAttribute] public bool IsSwitch { get; set; }
        [XmlAttribute] public bool HasSequenceNumber { get; set; }

        /// <summary>
        /// Up to how many inputs the user may give the block; 0 keeps the defined ones.
        /// </summary>
        [XmlAttribute] public int MaxInputs { get; set; }

        [XmlElement("Pin")]
        public List<PinDefinition> Pins { get; set; } = new List<PinDefinition>();

        [XmlElement("Property")]
        public List<PropertyDefinition> Properties { get; set; } = new List<PropertyDefinition>();

        public string LuaCode { get; set; } = "";

        public SymbolGeometry Symbol { get; set; } = new SymbolGeometry();
    }

    public class PinDefinition
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public SignalDirection Direction { get; set; }
        [XmlAttribute] public SignalType Signal { get; set; }
    }

    public enum PropertyKind
    {
        Decimal,
        ParameterId,
        Lua
    }

    public class PropertyDefinition
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public PropertyKind Kind { get; set; }
        [XmlAttribute] public string Value { get; set; } = "";
    }
}
