using System.Collections.Generic;
using CanvasSize = BelsaBex.UserFiles.OTP.CanvasSize;

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// The diagrams of one layout: the main diagram and any state-machine diagrams.
    /// </summary>
    public class BlockDiagramSystem
    {
        public List<BlockDiagram> Diagrams { get; } = new List<BlockDiagram>();
    }

    public class BlockDiagram
    {
        public string Name { get; set; } = "";

        public DiagramType DiagramType { get; set; }

        public CanvasSize PaperSize { get; set; } = CanvasSize.A4Portrait;

        public List<BlockInstantiation> Blocks { get; } = new List<BlockInstantiation>();

        public List<Net> Nets { get; } = new List<Net>();

        public List<CommentBox> CommentBoxes { get; } = new List<CommentBox>();

        public List<InternalConnector> InternalConnectors { get; } = new List<InternalConnector>();
    }

    /// <summary>
    /// The wire from one output to the inputs it drives.
    /// </summary>
    public class Net
    {
        public ConnectionPoint Source { get; set; }

        public List<ConnectionPoint> Targets { get; } = new List<ConnectionPoint>();
    }

    public class CommentBox
    {
        public Position Position { get; set; } = new Position();
        public double Width { get; set; } = 150;
        public double Height { get; set; } = 60;
        public string Text { get; set; } = "";
        public bool IsBorderVisible { get; set; } = true;
    }

    /// <summary>
    /// A named connector: a labelled pin that joins nets of one diagram by its name. Joined
    /// while unconnected, the pin turns to suit the other end: an input when an output feeds it,
    /// an output when it feeds an input. The connectors that feed nets carry the value of the
    /// fed connector of their name.
    /// </summary>
    public class InternalConnector
    {
        public InternalConnector(string name, Position position)
        {
            Name = name;
            Position = position;
            ConnectionPoint = new ConnectionPoint(null, new PinDefinition { Name = name, Direction = SignalDirection.In, Signal = SignalType.Logic });
        }

        public string Name { get; set; }

        public Position Position { get; set; }

        public ConnectionPoint ConnectionPoint { get; }
    }
}
