/*
 * Wraps a diagram block and its pins for a renderer. It turns model changes into change events and
 * passes presses, property edits and geometry changes on to the owning BlockDiagramView when the
 * block sits on a diagram. BlockView builds one ConnectionPointView per model pin and one property
 * view per block property. It adds a MultiPointConnectorView only when the definition allows more
 * inputs than it declares. Each state setter compares first, so its event fires only on a real
 * change. Pin positions are worked out on each read from the block's position, flip state and pin
 * order, so moves and flips need no stored pin coordinates; with no diagram, the calls to it are
 * skipped through ?.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// A block for its renderer: in the palette on its own, on a diagram joined to its
    /// BlockDiagramView, which takes its presses for selection, moves and connections.
    /// </summary>
    public class BlockView : IBlockView
    {
        /// <summary>
        /// Distance between pins down a block's side, and from the top to the first pin.
        /// </summary>
        public const double PinSpacing = 20;

        /// <summary>
        /// View-only state, not stored on the BlockInstantiation; each flag changes through an
        /// internal setter that raises its event only when the value differs.
        /// </summary>
        private bool _isSelected;
        private bool _isShowingError;
        private bool _showFound;
        private bool _isSimulationRunning;

        /// <summary>
        /// Kept in the same order as Block.ConnectionPoints; SetInputCount rebuilds it to match,
        /// reusing existing views so handlers on surviving pins stay attached.
        /// </summary>
        private readonly List<IConnectionPointView> _connectionPoints;

        public BlockView(BlockInstantiation block)
        {
            Block = block;
            // Each pin view is given this block, so it subscribes to ConfigurationChanged and
            // redraws its arrow when the block is flipped.
            _connectionPoints = block.ConnectionPoints.Select(p => (IConnectionPointView)new ConnectionPointView(p, this)).ToList();
            // A definition with 2 In pins and MaxInputs 8 gets one multi-point connector; with
            // MaxInputs 2 the list stays empty, so the renderer offers no input count control.
            MultiPointConnectorViews = block.Definition.MaxInputs > block.Definition.Pins.Count(p => p.Direction == SignalDirection.In)
                ? new List<IConnectorView> { new MultiPointConnectorView(this) }
                : new List<IConnectorView>();
            // PropertyViewFor reads Block.LuaService, so Block must be assigned before this line.
            Properties = block.Properties.Select(PropertyViewFor).ToList();
            // Only views that are PropertyView get a handler; each edit is reported to the
            // renderer and then marks the diagram changed.
            foreach (var property in Properties.OfType<PropertyView>())
            {
                // foreach gives each iteration its own variable, so each lambda reports its own
                // property rather than the last one.
                property.Property.ValueChanged += (_, _) =>
                {
                    PropertyValueChanged?.Invoke(this, property);
                    Diagram?.OnChanged();
                };
            }
        }

        public event EventHandler ConfigurationChanged;
        public event EventHandler<TextChangedEventArgs> DescriptionChanged;
        public event EventHandler<ErrorStateChangedEventArgs> ErrorStateChanged;
        public event EventHandler<FoundStateChangedEventArgs> FoundStateChanged;
        public event EventHandler<PointEventArgs> Moved;
        public event EventHandler NameChanged;
        public event PropertyValueChangedHandler PropertyValueChanged;
        public event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;
        public event EventHandler<NewSequenceNumberEventArgs> SequenceNumberChanged;
        public event EventHandler<SimulationStateChangedEventArgs> SimulationStateChanged;

        /// <summary>
        /// Raised for every press on the block, with the position in the block.
        /// </summary>
        public event EventHandler<PointEventArgs> MouseLeftButtonPressed;

        /// <summary>
        /// Set by the diagram when the block joins it; stays null for a palette block, which makes
        /// every diagram call below a no-op.
        /// </summary>
        internal BlockDiagramView Diagram { get; set; }

        public BlockInstantiation Block { get; }

        public IReadOnlyList<IConnectionPointView> ConnectionPoints => _connectionPoints;

        public IReadOnlyList<IPropertyView> Properties { get; }

        public IReadOnlyList<IConnectorView> MultiPointConnectorViews { get; }

        public string Name => Block.Name;

        /// <summary>
        /// The block's kind as its library names it.
        /// </summary>
        public BlockType Type => Block.Type;

        /// <summary>
        /// On a diagram a block reports its role there: the library kind that a diagram draws the
        /// same way.
        /// </summary>
        BlockType IBlockView.Type => Type switch
        {
            BlockType.Led => BlockType.CodeBlock,
            BlockType.Function => BlockType.OtgBlock,
            BlockType.Input => BlockType.Source,
            BlockType.Output => BlockType.Destination,
            BlockType.Parameter => BlockType.AutoIoBlock,
            BlockType.DataToLinkConnector => BlockType.SubdiagramOutput,
            BlockType.LinkToDataConnector => BlockType.SubdiagramInput,
            _ => Type
        };

        public SymbolGeometry Symbol => Block.Definition.Symbol;

        public double Width => Block.Definition.Width;

        /// <summary>
        /// Grows with the busier side: a definition height of 30 with 3 inputs and 1 output gives
        /// max(30, 20 * 3) = 60.
        /// </summary>
        public double Height => Math.Max(Block.Definition.Height, PinSpacing * Math.Max(Block.Inputs.Count(), Block.Outputs.Count()));

        /// <summary>
        /// A fresh point from the model's position on every read, so it always reflects the latest
        /// MoveBy.
        /// </summary>
        public HighPrecisionPoint Position => new HighPrecisionPoint(Block.Position.X, Block.Position.Y);

        public string Description
        {
            get => Block.Description;
            set
            {
                // Assigning the same text raises nothing and does not mark the diagram changed.
                if (Block.Description != value)
                {
                    Block.Description = value;
                    DescriptionChanged?.Invoke(this, new TextChangedEventArgs(value));
                    Diagram?.OnChanged();
                }
            }
        }

        public bool IsFlipped
        {
            get => Block.IsFlipped;
            set
            {
                // ConfigurationChanged reaches each pin view as ArrowDirectionChanged; the diagram
                // is told the geometry changed, since pins swap sides.
                if (Block.IsFlipped != value)
                {
                    Block.IsFlipped = value;
                    ConfigurationChanged?.Invoke(this, EventArgs.Empty);
                    Diagram?.OnBlockGeometryChanged(this);
                }
            }
        }

        public bool HasSequenceNumber => Block.Definition.HasSequenceNumber;

        /// <summary>
        /// Counts the diagram's blocks that take a sequence number, this one included if it does; 0
        /// in the palette.
        /// </summary>
        public int MaxSequenceNumber => Diagram?.BlockViews.Count(b => b.HasSequenceNumber) ?? 0;

        public int SequenceNumber
        {
            get => Block.SequenceNumber;
            // The value goes to the diagram instead of being stored here, so in the palette the
            // assignment has no effect.
            set => Diagram?.SetSequenceNumber(this, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            internal set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    SelectionStateChanged?.Invoke(this, new SelectionStateChangedEventArgs(value));
                }
            }
        }

        public bool IsShowingError
        {
            get => _isShowingError;
            internal set
            {
                if (_isShowingError != value)
                {
                    _isShowingError = value;
                    ErrorStateChanged?.Invoke(this, new ErrorStateChangedEventArgs(value));
                }
            }
        }

        public bool ShowFound
        {
            get => _showFound;
            internal set
            {
                if (_showFound != value)
                {
                    _showFound = value;
                    FoundStateChanged?.Invoke(this, new FoundStateChangedEventArgs(value));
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
                    // Only ConnectionPointView has the internal setter; the flag is also copied
                    // into pins created later by SetInputCount.
                    foreach (var point in ConnectionPoints.OfType<ConnectionPointView>())
                    {
                        point.IsSimulationRunning = value;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the blocks of the system that share this block's name and description, such as
        /// the two ends of a subdiagram link.
        /// </summary>
        public void FindBlocks() => Diagram?.System?.FindBlocks(this);

        public void HideFoundBlocks() => Diagram?.System?.HideFoundBlocks();

        /// <summary>
        /// Listeners see the press before the diagram handles it for selection and dragging.
        /// </summary>
        public void NotifyLeftMouseButtonPressed(HighPrecisionPoint position)
        {
            MouseLeftButtonPressed?.Invoke(this, new PointEventArgs(position));
            Diagram?.OnElementPressed(this);
        }

        public void NotifyLeftMouseButtonReleased(HighPrecisionPoint position)
        {
        }

        /// <summary>
        /// The renderer opens its editors on a double click; the blocks themselves do nothing.
        /// </summary>
        public void NotifyMouseDoubleClick()
        {
        }

        internal void MoveBy(double dx, double dy)
        {
            // From (100, 40), MoveBy(10, -5) stores (110, 35), and Moved carries that new view
            // position.
            Block.Position = new Position(Block.Position.X + dx, Block.Position.Y + dy);
            Moved?.Invoke(this, new PointEventArgs(Position));
        }

        /// <summary>
        /// Changes the number of inputs; the nets on removed inputs lose those ends.
        /// </summary>
        internal void SetInputCount(int count)
        {
            // removed holds the model pins dropped by the new count.
            var removed = Block.SetInputCount(count);
            // Nothing to rebuild when the pin count is unchanged and no pin was removed.
            if (Block.ConnectionPoints.Count == _connectionPoints.Count && removed.Count == 0)
            {
                return;
            }

            // Existing views are matched by their model pin; new pins get a fresh view that starts
            // with the block's current simulation state.
            var views = Block.ConnectionPoints.Select(p => _connectionPoints.FirstOrDefault(v => v.ConnectionPoint == p)
                ?? new ConnectionPointView(p, this) { IsSimulationRunning = IsSimulationRunning }).ToList();
            _connectionPoints.Clear();
            _connectionPoints.AddRange(views);
            // The view list is rebuilt before the diagram trims the nets and before the events
            // fire, so handlers see only the current pins.
            Diagram?.RemoveNetEnds(removed, false);
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            Diagram?.OnBlockGeometryChanged(this);
        }

        /// <summary>
        /// Carries the value read after the change, so the diagram must have updated
        /// Block.SequenceNumber first.
        /// </summary>
        internal void RaiseSequenceNumberChanged() => SequenceNumberChanged?.Invoke(this, new NewSequenceNumberEventArgs(SequenceNumber));

        internal void RaiseFound(bool found) => ShowFound = found;

        /// <summary>
        /// Any kind other than ParameterId and Lua falls to the decimal editor.
        /// </summary>
        private IPropertyView PropertyViewFor(BlockProperty property)
        {
            switch (property.Kind)
            {
                case PropertyKind.ParameterId:
                    return new ParameterIdPropertyView(property, Block.LuaService);
                case PropertyKind.Lua:
                    return new LuaPropertyView(property);
                default:
                    return new DecimalPropertyView(property);
            }
        }
    }

    /// <summary>
    /// A pin of a block. Inputs sit on the left and outputs on the right, swapped when the block
    /// is flipped, one PinSpacing apart.
    /// </summary>
    public class ConnectionPointView : IConnectionPointView
    {
        /// <summary>
        /// Pin view state, changed only through internal setters.
        /// </summary>
        private bool _isShowingError;
        private bool _isSimulationRunning;
        private bool _isHighlighted;

        public ConnectionPointView(ConnectionPoint connectionPoint, BlockView block)
        {
            ConnectionPoint = connectionPoint;
            BlockView = block;
            // Forwards model value changes with the value read at that moment.
            connectionPoint.ValueChanged += (_, _) => ValueChanged?.Invoke(this, new ConnectorValueChangedEventArgs(connectionPoint.Value));
            // block is null for an internal connector's pin, which has no flip to follow.
            if (block != null)
            {
                block.ConfigurationChanged += (_, _) => ArrowDirectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ArrowDirectionChanged;
        public event EventHandler ConnectionStateChanged;
        public event EventHandler<ErrorStateChangedEventArgs> ErrorStateChanged;
        public event EventHandler HighlightStateChanged;
        public event EventHandler UnconnectedStateChanged;
        public event EventHandler<ConnectorValueChangedEventArgs> ValueChanged;

        public ConnectionPoint ConnectionPoint { get; }

        /// <summary>
        /// The block the pin belongs to; null for an internal connector's pin.
        /// </summary>
        public BlockView BlockView { get; }

        /// <summary>
        /// Taken from the owning block, else from the internal connector; null when neither is on a
        /// diagram.
        /// </summary>
        internal BlockDiagramView Diagram => BlockView?.Diagram ?? Connector?.Diagram;

        internal InternalConnectorView Connector { get; set; }

        public string Name => ConnectionPoint.Name;

        public SignalDirection SignalDirection => ConnectionPoint.Direction;

        public SignalType SignalType => ConnectionPoint.SignalType;

        /// <summary>
        /// The two tests are compared for inequality: an unflipped input or a flipped output is on
        /// the Left, and a flipped input or an unflipped output is on the Right; a pin with no
        /// block counts as unflipped.
        /// </summary>
        public IConnectionPointView.BlockSide Side =>
            (SignalDirection == SignalDirection.In) != (BlockView?.IsFlipped ?? false) ? IConnectionPointView.BlockSide.Left : IConnectionPointView.BlockSide.Right;

        /// <summary>
        /// Left-side pins draw their arrow pointing right and right-side pins pointing left.
        /// </summary>
        public IConnectionPointView.ArrowDirection DrawingDirection =>
            Side == IConnectionPointView.BlockSide.Left ? IConnectionPointView.ArrowDirection.Right : IConnectionPointView.ArrowDirection.Left;

        public HighPrecisionPoint RelativePosition
        {
            get
            {
                if (BlockView == null)
                {
                    // An internal connector's pin sits at half its height, on its left edge or at
                    // its full width.
                    return new HighPrecisionPoint(Side == IConnectionPointView.BlockSide.Left ? 0 : InternalConnectorView.Width, InternalConnectorView.Height / 2);
                }

                // Pins are spaced within their own direction: the second input gets 20 / 2 + 20 *
                // 1 = 30, level with the second output.
                var samePins = BlockView.Block.ConnectionPoints.Where(p => p.Direction == SignalDirection).ToList();
                var y = BlockView.PinSpacing / 2 + BlockView.PinSpacing * samePins.IndexOf(ConnectionPoint);
                return new HighPrecisionPoint(Side == IConnectionPointView.BlockSide.Left ? 0 : BlockView.Width, y);
            }
        }

        /// <summary>
        /// Where the pin is on the diagram.
        /// </summary>
        public HighPrecisionPoint AbsolutePosition
        {
            get
            {
                // A pin with no block must have Connector set before this is read.
                var origin = BlockView?.Position ?? Connector.Position;
                // RelativePosition is recomputed for each coordinate, so both come from the same
                // pin order and flip state.
                return new HighPrecisionPoint(origin.X + RelativePosition.X, origin.Y + RelativePosition.Y);
            }
        }

        public bool IsConnected => Diagram?.IsConnected(ConnectionPoint) ?? false;

        /// <summary>
        /// Only inputs with no net can be marked; outputs never can.
        /// </summary>
        public bool CanMarkIntentionallyUnconnected => SignalDirection == SignalDirection.In && !IsConnected;

        public bool IsIntentionallyUnconnected
        {
            get => ConnectionPoint.IsIntentionallyUnconnected;
            set
            {
                if (ConnectionPoint.IsIntentionallyUnconnected != value)
                {
                    // The flag lives on the model pin, so it is saved with the block and read back
                    // by the getter.
                    ConnectionPoint.IsIntentionallyUnconnected = value;
                    UnconnectedStateChanged?.Invoke(this, EventArgs.Empty);
                    // Renderer first, then the diagram is marked changed.
                    Diagram?.OnChanged();
                }
            }
        }

        /// <summary>
        /// Set while a connection drawn from another pin can end on this one.
        /// </summary>
        public bool IsHighlighted
        {
            get => _isHighlighted;
            internal set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    HighlightStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsShowingError
        {
            get => _isShowingError;
            internal set
            {
                if (_isShowingError != value)
                {
                    _isShowingError = value;
                    ErrorStateChanged?.Invoke(this, new ErrorStateChangedEventArgs(value));
                }
            }
        }

        public bool IsSimulationRunning
        {
            get => _isSimulationRunning;
            // Raises no event; the block view sets it together with its own flag.
            internal set => _isSimulationRunning = value;
        }

        /// <summary>
        /// The renderer's pin length; pins are measured from the block's edge, so it is not kept.
        /// </summary>
        public void NotifyConnectionPointLength(double length)
        {
        }

        /// <summary>
        /// Press and release both go to the diagram, which handles drawing a connection from one
        /// pin to another.
        /// </summary>
        public void NotifyLeftMouseButtonPressed() => Diagram?.OnConnectionPointPressed(this);

        public void NotifyLeftMouseButtonReleased() => Diagram?.OnConnectionPointReleased(this);

        internal void RaiseConnectionStateChanged() => ConnectionStateChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Lets the diagram redraw this pin's arrow on its own, without a configuration change on
        /// the block.
        /// </summary>
        internal void RaiseArrowDirectionChanged() => ArrowDirectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The inputs of a block whose library definition lets the user add inputs up to MaxInputs.
    /// </summary>
    public class MultiPointConnectorView : IConnectorView
    {
        /// <summary>
        /// The block whose inputs this connector counts and resizes.
        /// </summary>
        private readonly BlockView _block;

        public MultiPointConnectorView(BlockView block) => _block = block;

        public int ConnectionPointCount
        {
            // The block's current number of inputs, which may exceed the definition's fixed pins.
            get => _block.Block.Inputs.Count();
            // Goes through BlockView.SetInputCount so pin views, nets and geometry stay in step
            // with the model.
            set => _block.SetInputCount(value);
        }

        /// <summary>
        /// A fixed label; this connector only ever adjusts inputs.
        /// </summary>
        public string Direction => "input";

        /// <summary>
        /// The definition's own In pins set the lower bound, so added inputs can be removed but
        /// declared ones cannot.
        /// </summary>
        public int MinConnectionPoints => _block.Block.Definition.Pins.Count(p => p.Direction == SignalDirection.In);

        /// <summary>
        /// The upper bound comes from the block's library definition.
        /// </summary>
        public int MaxConnectionPoints => _block.Block.Definition.MaxInputs;
    }
}
