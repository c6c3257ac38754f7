/*
 * Holds a block symbol's drawing as three flat lists (lines, circles and labels), each read from
 * and written to XML as repeated Line, Circle and Label elements with no wrapper around each list.
 * Every coordinate is an attribute in block units from the block's top-left corner, and circles
 * and labels are placed by their centre.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// The drawing inside a block, in block units from its top-left corner.
    /// </summary>
    public class SymbolGeometry
    {
        [XmlElement("Line")]
        public List<LineGeometry> Lines { get; set; } = new List<LineGeometry>();

        [XmlElement("Circle")]
        public List<CircleGeometry> Circles { get; set; } = new List<CircleGeometry>();

        [XmlElement("Label")]
        public List<LabelGeometry> Labels { get; set; } = new List<LabelGeometry>();
    }

    public class LineGeometry
    {
        /// <summary>
        /// Written to XML by member name; a line without a Style attribute keeps the default,
        /// Solid.
        /// </summary>
        public enum LineStyle
        {
            Solid,
            Dashed
        }

        [XmlAttribute] public double StartX { get; set; }
        [XmlAttribute] public double StartY { get; set; }
        [XmlAttribute] public double EndX { get; set; }
        [XmlAttribute] public double EndY { get; set; }
        [XmlAttribute] public LineStyle Style { get; set; }
    }

    public class CircleGeometry
    {
        [XmlAttribute] public double CentreX { get; set; }
        [XmlAttribute] public double CentreY { get; set; }
        [XmlAttribute] public double Radius { get; set; }
    }

    /// <summary>
    /// A text; with Property set, the value of that block property is shown before Text.
    /// </summary>
    public class LabelGeometry
    {
        [XmlAttribute] public double CentreX { get; set; }
        [XmlAttribute] public double CentreY { get; set; }
        /// <summary>
        /// Stays 12 when the attribute is absent.
        /// </summary>
        [XmlAttribute] public double FontSize { get; set; } = 12;
        /// <summary>
        /// Empty shows Text alone.
        /// </summary>
        [XmlAttribute] public string Property { get; set; } = "";
        [XmlAttribute] public string Text { get; set; } = "";
    }
}
