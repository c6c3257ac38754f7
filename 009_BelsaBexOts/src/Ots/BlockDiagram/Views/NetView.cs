/*
 * Draws a net as straight lines from its source pin to each target pin and forwards changes in the
 * source's value to renderers. All geometry comes from the diagram's pin positions and is worked
 * out again on each read: a trunk runs TrunkLength out of the source pin on the side it faces,
 * then each target gets a vertical segment along the trunk's X and a horizontal segment to the
 * pin. The constructor subscribes to the source's ValueChanged and Detach removes that
 * subscription. Line and junction views are plain holders that the net builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// A net as lines: a short trunk out of the source pin, then to each target pin across and
    /// along, with a junction on the trunk where it branches.
    /// </summary>
    public class NetView : INetView
    {
        /// <summary>
        /// Length of the trunk out of the source pin.
        /// </summary>
        public const double TrunkLength = 10;

        private bool _isSelected;
        private bool _isSimulationRunning;

        public NetView(Net net, BlockDiagramView diagram)
        {
            Net = net;
            Diagram = diagram;
            net.Source.ValueChanged += OnSourceValueChanged;
        }

        public event EventHandler ConfigurationChanged;
        public event EventHandler SelectionStateChanged;
        public event EventHandler<SimulationStateChangedEventArgs> SimulationStateChanged;
        public event EventHandler<ConnectorValueChangedEventArgs> ValueChanged;

        public Net Net { get; }

        internal BlockDiagramView Diagram { get; }

        public SignalType SignalType => Net.Source.SignalType;

        public ValueWithStatus Value => Net.Source.Value;

        /// <summary>
        /// Logic values are shown as True or False; every other type uses the value's own text.
        /// </summary>
        public string ValueAsString => SignalType == SignalType.Logic ? (Value.AsBool ? "True" : "False") : Value.ToString();

        public IReadOnlyList<ILineView> Lines
        {
            get
            {
                // Example: a right-side source at (100,50) gives a trunk at (110,50), and a target
                // at (200,80) adds (110,50) to (110,80) and (110,80) to (200,80). With no targets
                // only the trunk line is returned.
                var start = Diagram.PositionOf(Net.Source);
                var trunk = Trunk;
                var lines = new List<ILineView> { new LineView(start, trunk, this) };
                foreach (var end in Net.Targets.Select(Diagram.PositionOf))
                {
                    var corner = new HighPrecisionPoint(trunk.X, end.Y);
                    lines.Add(new LineView(trunk, corner, this));
                    lines.Add(new LineView(corner, end, this));
                }

                return lines;
            }
        }

        /// <summary>
        /// A single target needs no junction because its line simply turns at the trunk.
        /// </summary>
        public IReadOnlyList<IJunctionView> Junctions =>
            Net.Targets.Count > 1 ? new List<IJunctionView> { new JunctionView(Trunk) } : new List<IJunctionView>();

        /// <summary>
        /// The label is placed from the trunk end, X plus 2 and Y minus 14.
        /// </summary>
        public HighPrecisionPoint ValuePosition => new HighPrecisionPoint(Trunk.X + 2, Trunk.Y - 14);

        public bool IsValueFlipped => Net.Targets.Count > 0 && Diagram.PositionOf(Net.Targets[0]).X < Trunk.X;

        public bool IsSelected
        {
            get => _isSelected;
            internal set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    SelectionStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsSimulationRunning
        {
            get => _isSimulationRunning;
            internal set
            {
                if (_isSimulationRunning != value)
                {
                    _isSimulationRunning = value;
                    SimulationStateChanged?.Invoke(this, new SimulationStateChangedEventArgs(value));
                }
            }
        }

        private HighPrecisionPoint Trunk
        {
            get
            {
                var start = Diagram.PositionOf(Net.Source);
                var view = Diagram.ViewOf(Net.Source);
                // A null view gives a null Side, which is not Left, so the trunk then goes to the
                // right.
                var direction = view?.Side == IConnectionPointView.BlockSide.Left ? -1 : 1;
                return new HighPrecisionPoint(start.X + direction * TrunkLength, start.Y);
            }
        }

        public void NotifyMouseDoubleClicked(ILineView lineView, HighPrecisionPoint position)
        {
        }

        public void NotifyMouseLeftButtonPressed(ILineView lineView, HighPrecisionPoint position) => Diagram.OnElementPressed(this);

        public void NotifyMouseLeftButtonReleased(ILineView lineView, HighPrecisionPoint position)
        {
        }

        /// <summary>
        /// Internal, so the diagram decides when renderers must redraw the net.
        /// </summary>
        internal void RaiseConfigurationChanged() => ConfigurationChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Undoes the subscription made in the constructor.
        /// </summary>
        internal void Detach() => Net.Source.ValueChanged -= OnSourceValueChanged;

        /// <summary>
        /// Reads Value when the event fires and passes that value on.
        /// </summary>
        private void OnSourceValueChanged(object sender, EventArgs e) => ValueChanged?.Invoke(this, new ConnectorValueChangedEventArgs(Value));
    }

    public class LineView : ILineView
    {
        private readonly NetView _net;

        public LineView(HighPrecisionPoint start, HighPrecisionPoint end, NetView net)
        {
            StartPosition = start;
            EndPosition = end;
            _net = net;
        }

        public HighPrecisionPoint StartPosition { get; }

        public HighPrecisionPoint EndPosition { get; }

        /// <summary>
        /// Follows the owning net, so all lines of a net show as selected together.
        /// </summary>
        public bool IsSelected => _net.IsSelected;
    }

    public class JunctionView : IJunctionView
    {
        public JunctionView(HighPrecisionPoint position) => Position = position;

        public HighPrecisionPoint Position { get; }
    }
}
