using System.Xml.Serialization;

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// Where an element's top-left corner sits on its diagram.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double x, double y)
        {
            X = x;
            Y = y;
        }

        [XmlAttribute]
        public double X { get; set; }

        [XmlAttribute]
        public double Y { get; set; }
    }
}
