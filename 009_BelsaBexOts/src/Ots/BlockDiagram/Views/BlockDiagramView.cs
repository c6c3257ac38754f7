/*
 * Holds one diagram model and its element views and keeps the two in step: Load rebuilds every
 * view from a model, and each edit changes the model and the matching views together. Pointer
 * input arrives in order. NotifyPreviewLeftMouseButtonPressed clears _pressedElement, element and
 * pin handlers may set it, and NotifyLeftMouseButtonPressed acts on what was set. On release, the
 * preview ends moves and selection boxes, then a pin or the plain release ends a connection.
 * SelectionManager, MoveManager and ConnectionManager hold the state of the current gesture. Every
 * content change ends in OnChanged, which hands the diagram to its system view for an undo
 * snapshot and an error refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Managers;
using BelsaBex.Ots.BlockDiagram.Storage;
using BelsaBex.Ots.BlockDiagram.Structure;
using CanvasSize = BelsaBex.UserFiles.OTP.CanvasSize;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// One diagram for its renderer. The renderer forwards pointer and key input through the
    /// Notify methods, in diagram units; the diagram selects, moves, connects and edits its
    /// elements and reports every change through its view collections and events.
    /// </summary>
    public class BlockDiagramView
    {
        /// <summary>
        /// How far an arrow key moves the selection; with Ctrl held, one unit.
        /// </summary>
        public const double KeyMoveStep = 10;

        /// <summary>
        /// How far pasted elements sit from the copied ones.
        /// </summary>
        public const double PasteOffset = 20;

        /// <summary>
        /// Zoom stays between 0.25 and 4 and changes by a factor of 1.25 per step.
        /// </summary>
        public const double MinimumZoom = 0.25;
        public const double MaximumZoom = 4;
        public const double ZoomStep = 1.25;

        /// <summary>
        /// The element that took the current press, set between the preview press and the plain
        /// press.
        /// </summary>
        private object _pressedElement;
        private bool _isShowingError;
        private bool _isSimulationRunning;
        /// <summary>
        /// Used for any paper size the switches do not list; starts at the A4 portrait size.
        /// </summary>
        private double _customWidth = 794, _customHeight = 1123;

        public BlockDiagramView(Structure.BlockDiagram diagram, BlockDiagramSystemView system)
        {
            // System is set before Load because loading clears the selection, and that reads the
            // clipboard through System.
            System = system;
            Load(diagram);
        }

        public delegate void NameChangedHandler(BlockDiagramView diagramView, string name);
        public delegate void PaperChangedHandler(BlockDiagramView diagramView);
        public delegate void RequestPanHandler(double distanceX, double distanceY);

        public event NameChangedHandler NameChanged;
        public event PaperChangedHandler PaperChanged;
        public event RequestPanHandler RequestPan;
        public event EventHandler BlockOrderChanged;
        public event EventHandler<ErrorStateChangedEventArgs> ErrorStatusChanged;
        public event EventHandler<FoundStateChangedEventArgs> FoundBlockStatusChanged;
        public event EventHandler<SimulationStateChangedEventArgs> SimulationStateChanged;
        public event EventHandler ZoomChanged;

        public Structure.BlockDiagram Model { get; private set; }

        public BlockDiagramSystemView System { get; }

        public ViewCollection<IBlockView> BlockViews { get; } = new ViewCollection<IBlockView>();

        public ViewCollection<INetView> NetViews { get; } = new ViewCollection<INetView>();

        public ViewCollection<ICommentBoxView> CommentBoxViews { get; } = new ViewCollection<ICommentBoxView>();

        public ViewCollection<IInternalConnectorView> InternalConnectorViews { get; } = new ViewCollection<IInternalConnectorView>();

        public SelectionManager SelectionManager { get; } = new SelectionManager();

        public MoveManager MoveManager { get; } = new MoveManager();

        public ConnectionManager ConnectionManager { get; } = new ConnectionManager();

        public NetManager NetManager { get; } = new NetManager();

        public string Name
        {
            get => Model.Name;
            set
            {
                // A rename raises only NameChanged; it does not pass through OnChanged.
                if (Model.Name != value)
                {
                    Model.Name = value;
                    NameChanged?.Invoke(this, value);
                }
            }
        }

        public DiagramType DiagramType => Model.DiagramType;

        /// <summary>
        /// While set, arrow keys do not move the selection.
        /// </summary>
        public bool IsCommentBoxEdited { get; internal set; }

        public bool ContainsFoundBlocks => BlockViews.Any(b => b.ShowFound);

        #region Paper and zoom
        public CanvasSize PaperSize
        {
            get => Model.PaperSize;
            set
            {
                // Like Name, a paper change raises only PaperChanged and does not pass through
                // OnChanged.
                if (Model.PaperSize != value)
                {
                    Model.PaperSize = value;
                    PaperChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// The paper's width at 96 units an inch; a custom size keeps the last one set.
        /// </summary>
        public double PaperWidth => PaperSize switch
        {
            CanvasSize.A4Portrait => 794,
            CanvasSize.A4Landscape => 1123,
            CanvasSize.A3Portrait => 1123,
            CanvasSize.A3Landscape => 1587,
            _ => _customWidth
        };

        /// <summary>
        /// The same sizes turned. At 96 units an inch, A4 is 210 mm / 25.4 × 96 ≈ 794 wide and 297
        /// mm ≈ 1123 high, and A3's 420 mm gives 1587; landscape swaps width and height.
        /// </summary>
        public double PaperHeight => PaperSize switch
        {
            CanvasSize.A4Portrait => 1123,
            CanvasSize.A4Landscape => 794,
            CanvasSize.A3Portrait => 1587,
            CanvasSize.A3Landscape => 1123,
            _ => _customHeight
        };

        public double ZoomFactor { get; private set; } = 1;

        public void ZoomIn() => SetZoom(ZoomFactor * ZoomStep);

        public void ZoomOut() => SetZoom(ZoomFactor / ZoomStep);

        private void SetZoom(double zoom)
        {
            // Clamped before comparing. From 1, seven ZoomIn steps give 1.25^7 ≈ 4.77, which is
            // stored as 4; a further ZoomIn leaves 4 and raises no event. After a clamp the factor
            // is no longer a power of 1.25: from 4, ZoomOut gives 3.2.
            zoom = Math.Max(MinimumZoom, Math.Min(MaximumZoom, zoom));
            if (zoom != ZoomFactor)
            {
                ZoomFactor = zoom;
                ZoomChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region State
        public bool IsShowingError
        {
            get => _isShowingError;
            private set
            {
                // Raised only on a change, so repeated UpdateErrors calls with the same outcome
                // stay quiet.
                if (_isShowingError != value)
                {
                    _isShowingError = value;
                    ErrorStatusChanged?.Invoke(this, new ErrorStateChangedEventArgs(value));
                }
            }
        }

        public bool IsSimulationRunning
        {
            get => _isSimulationRunning;
            internal set
            {
                if (_isSimulationRunning == value)
                {
                    return;
                }

                _isSimulationRunning = value;
                // Pushed to every view; the casts expect only the concrete views that AddView
                // creates.
                foreach (var block in BlockViews.Cast<BlockView>()) block.IsSimulationRunning = value;
                foreach (var net in NetViews.Cast<NetView>()) net.IsSimulationRunning = value;
                foreach (var connector in InternalConnectorViews.Cast<InternalConnectorView>()) connector.IsSimulationRunning = value;
                SimulationStateChanged?.Invoke(this, new SimulationStateChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Marks every input that is neither connected nor marked as intentionally unconnected,
        /// its block and the diagram; with showErrors false all marks are cleared.
        /// </summary>
        internal void UpdateErrors(bool showErrors)
        {
            // Consider a block with one connected input and one open input, neither marked
            // intentionally unconnected: the open pin, the block and the diagram are marked.
            // Output pins are never marked. With showErrors false every pin clears, and the block
            // and diagram follow.
            foreach (BlockView block in BlockViews)
            {
                foreach (ConnectionPointView point in block.ConnectionPoints)
                {
                    point.IsShowingError = showErrors && point.SignalDirection == SignalDirection.In && !point.IsConnected && !point.IsIntentionallyUnconnected;
                }

                block.IsShowingError = block.ConnectionPoints.Any(p => p.IsShowingError);
            }

            IsShowingError = BlockViews.Any(b => b.IsShowingError);
        }

        internal void UpdateFound()
        {
            FoundBlockStatusChanged?.Invoke(this, new FoundStateChangedEventArgs(ContainsFoundBlocks));
        }
        #endregion

        #region Building from the model
        /// <summary>
        /// Shows this diagram model, replacing all views.
        /// </summary>
        internal void Load(Structure.BlockDiagram diagram)
        {
            // Deselects first, so the selection status is back to Idle before the old views go.
            ClearSelection();
            foreach (var net in NetViews.Cast<NetView>()) net.Detach();
            NetViews.Clear();
            BlockViews.Clear();
            CommentBoxViews.Clear();
            InternalConnectorViews.Clear();
            // The old name and paper are read before Model changes; on the first load from the
            // constructor both are null and no event is raised.
            var oldName = Model?.Name;
            var oldPaper = Model?.PaperSize;
            Model = diagram;
            // Nets come last, because their views and RaiseConnectionStateChanged look up pin
            // views, which exist only once block and connector views are added.
            foreach (var block in diagram.Blocks) AddView(block);
            foreach (var commentBox in diagram.CommentBoxes) AddView(commentBox);
            foreach (var connector in diagram.InternalConnectors) AddView(connector);
            foreach (var net in diagram.Nets) AddView(net);
            if (oldName != null && oldName != diagram.Name) NameChanged?.Invoke(this, diagram.Name);
            if (oldPaper != null && oldPaper != diagram.PaperSize) PaperChanged?.Invoke(this);
        }

        private object AddView(object element)
        {
            switch (element)
            {
                case BlockInstantiation block:
                    // Each new view takes the current simulation state, so views added during a
                    // run show values.
                    var blockView = new BlockView(block) { Diagram = this, IsSimulationRunning = IsSimulationRunning };
                    BlockViews.Add(blockView);
                    return blockView;
                case Net net:
                    var netView = new NetView(net, this) { IsSimulationRunning = IsSimulationRunning };
                    NetViews.Add(netView);
                    // Updates the pins at both ends of the new net.
                    RaiseConnectionStateChanged(net);
                    return netView;
                case CommentBox commentBox:
                    var commentBoxView = new CommentBoxView(commentBox, this);
                    CommentBoxViews.Add(commentBoxView);
                    return commentBoxView;
                case InternalConnector connector:
                    var connectorView = new InternalConnectorView(connector, this) { IsSimulationRunning = IsSimulationRunning };
                    InternalConnectorViews.Add(connectorView);
                    return connectorView;
                // Any other element gives null and adds no view.
                default:
                    return null;
            }
        }
        #endregion

        #region Geometry helpers
        /// <summary>
        /// Every block pin, plus each connector's single pin.
        /// </summary>
        private IEnumerable<ConnectionPointView> PointViews =>
            BlockViews.SelectMany(b => b.ConnectionPoints).Concat(InternalConnectorViews.Select(c => c.ConnectionPoint)).OfType<ConnectionPointView>();

        /// <summary>
        /// Linear search; null when the pin has no view on this diagram.
        /// </summary>
        internal ConnectionPointView ViewOf(ConnectionPoint point) => PointViews.FirstOrDefault(p => p.ConnectionPoint == point);

        /// <summary>
        /// A pin without a view gives the origin (0,0).
        /// </summary>
        internal HighPrecisionPoint PositionOf(ConnectionPoint point) => ViewOf(point)?.AbsolutePosition ?? new HighPrecisionPoint();

        /// <summary>
        /// A pin counts as connected if it is the source or a target of any net.
        /// </summary>
        internal bool IsConnected(ConnectionPoint point) => Model.Nets.Any(n => n.Source == point || n.Targets.Contains(point));

        private IEnumerable<object> Selectables =>
            BlockViews.Cast<object>().Concat(CommentBoxViews).Concat(InternalConnectorViews).Concat(NetViews);

        private IEnumerable<object> SelectedElements => Selectables.Where(IsSelected);

        private static bool IsSelected(object element) => element switch
        {
            BlockView b => b.IsSelected,
            CommentBoxView c => c.IsSelected,
            InternalConnectorView i => i.IsSelected,
            NetView n => n.IsSelected,
            _ => false
        };

        private static void SetSelected(object element, bool selected)
        {
            switch (element)
            {
                case BlockView b: b.IsSelected = selected; break;
                case CommentBoxView c: c.IsSelected = selected; break;
                case InternalConnectorView i: i.IsSelected = selected; break;
                case NetView n: n.IsSelected = selected; break;
            }
        }

        /// <summary>
        /// Nets fall to the last case; every comparison with NaN is false, so a selection box never
        /// takes a net.
        /// </summary>
        private static (HighPrecisionPoint TopLeft, double Width, double Height) BoundsOf(object element) => element switch
        {
            BlockView b => (b.Position, b.Width, b.Height),
            CommentBoxView c => (c.Position, c.Width, c.Height),
            InternalConnectorView i => (i.Position, InternalConnectorView.Width, InternalConnectorView.Height),
            _ => (new HighPrecisionPoint(double.NaN, double.NaN), 0, 0)
        };
        #endregion

        #region Selection
        private void ClearSelection()
        {
            // Copied to a list first, because SelectedElements filters on the very flags being
            // cleared.
            foreach (var element in SelectedElements.ToList()) SetSelected(element, false);
            UpdateSelectionStatus();
        }

        private void UpdateSelectionStatus()
        {
            SelectionManager.Status = SelectedElements.Any() ? SelectionManagerStatus.SelectionMade : SelectionManagerStatus.Idle;
            UpdateEditOptions();
        }

        internal void UpdateEditOptions()
        {
            // Copy needs a selection, and paste needs a StorableDiagram on the clipboard; without
            // a clipboard service, paste is off.
            SelectionManager.UpdateEditOptions(SelectedElements.Any(), System.Clipboard?.IsPasteAvailable<StorableDiagram>() ?? false);
        }

        private void SelectOnly(IEnumerable<object> elements)
        {
            // Selects exactly the given elements and deselects every other one.
            var chosen = elements.ToList();
            foreach (var element in Selectables.ToList()) SetSelected(element, chosen.Contains(element));
            UpdateSelectionStatus();
        }
        #endregion

        #region Input from the renderer
        public void NotifyPreviewLeftMouseButtonPressed(HighPrecisionPoint position)
        {
            // Reset on every press so that a press on bare paper leaves it null; element and pin
            // handlers set it before NotifyLeftMouseButtonPressed runs.
            _pressedElement = null;
        }

        /// <summary>
        /// A press on the diagram that no pin took: on an element it selects it (Ctrl or Shift
        /// adds or removes it) and starts a move; on the paper it starts a selection box.
        /// </summary>
        public void NotifyLeftMouseButtonPressed(HighPrecisionPoint position)
        {
            // A press on bare paper, or on a pin, clears the selection and starts a box.
            if (_pressedElement is null || _pressedElement is ConnectionPointView)
            {
                ClearSelection();
                SelectionManager.StartBox(position);
                return;
            }

            var keyboard = System.KeyBoardService;
            // Ctrl or Shift toggles the pressed element and keeps the rest of the selection.
            if (keyboard != null && (keyboard.IsControlKeyPressed || keyboard.IsShiftKeyPressed))
            {
                SetSelected(_pressedElement, !IsSelected(_pressedElement));
                UpdateSelectionStatus();
            }
            else if (!IsSelected(_pressedElement))
            {
                // A plain press on an unselected element makes it the only selected one; on an
                // element already selected the selection stays, so a group can be dragged.
                SelectOnly(new[] { _pressedElement });
            }

            // A move starts only when the element ends up selected and is not a net, so a Ctrl
            // press that deselects starts none. HasMoved stays false until the pointer moves, so a
            // plain click records nothing.
            if (IsSelected(_pressedElement) && !(_pressedElement is NetView))
            {
                MoveManager.ManagerStatus = MoveManagerStatus.Moving;
                MoveManager.LastPoint = position;
                MoveManager.HasMoved = false;
            }
        }

        public void NotifyMouseMoved(HighPrecisionPoint position, bool leftButtonPressed)
        {
            if (MoveManager.ManagerStatus == MoveManagerStatus.Moving && leftButtonPressed)
            {
                // Moves by the distance since the last event: from (100,50) to (104,47) the
                // selection moves by (4,-3).
                double dx = position.X - MoveManager.LastPoint.X, dy = position.Y - MoveManager.LastPoint.Y;
                MoveManager.LastPoint = position;
                if (dx != 0 || dy != 0)
                {
                    MoveSelection(dx, dy);
                    MoveManager.HasMoved = true;
                }
            }
        }

        /// <summary>
        /// Ends a move or a selection box; comes before the release reaches any element.
        /// </summary>
        public void NotifyPreviewLeftMouseButtonReleased(HighPrecisionPoint position, bool isInsideCanvas)
        {
            if (MoveManager.ManagerStatus == MoveManagerStatus.Moving)
            {
                MoveManager.ManagerStatus = MoveManagerStatus.Idle;
                // One undo step for the whole drag, not one per mouse move.
                if (MoveManager.HasMoved)
                {
                    OnChanged();
                }
            }

            if (SelectionManager.Status == SelectionManagerStatus.SelectionBoxActive)
            {
                var start = SelectionManager.BoxStart;
                // Corners are normalized, so a box dragged up and left works: from (200,200) to
                // (50,50) gives left 50 and right 200. Only elements wholly inside are taken, such
                // as a 60×40 block at (60,60) reaching (120,100).
                double left = Math.Min(start.X, position.X), right = Math.Max(start.X, position.X);
                double top = Math.Min(start.Y, position.Y), bottom = Math.Max(start.Y, position.Y);
                SelectionManager.EndBox();
                // Replaces the selection, so a box over nothing clears it.
                SelectOnly(Selectables.Where(e =>
                {
                    var (topLeft, width, height) = BoundsOf(e);
                    return topLeft.X >= left && topLeft.Y >= top && topLeft.X + width <= right && topLeft.Y + height <= bottom;
                }));
            }
        }

        /// <summary>
        /// A release that no pin took ends any connection being drawn.
        /// </summary>
        public void NotifyLeftMouseButtonReleased(HighPrecisionPoint position)
        {
            StopConnecting();
        }

        public void NotifyMouseWheel(int delta, HighPrecisionPoint position)
        {
            // Only the sign counts; a zero delta does nothing.
            if (delta > 0) ZoomIn();
            else if (delta < 0) ZoomOut();
        }

        /// <summary>
        /// Refreshes paste availability, since the clipboard can change while the pointer is
        /// elsewhere.
        /// </summary>
        public void NotifyMouseEntered() => UpdateEditOptions();

        public void NotifyMouseLeft()
        {
        }

        /// <summary>
        /// Arrow keys move the selection.
        /// </summary>
        public void NotifyKeyPressed(KeyboardKey key, bool controlKeyPressed)
        {
            // Ignored while a comment box is edited, so arrow keys stay with its text, and also
            // when nothing is selected.
            if (IsCommentBoxEdited || SelectionManager.Status != SelectionManagerStatus.SelectionMade)
            {
                return;
            }

            // Ctrl moves by one unit, otherwise by KeyMoveStep: Right without Ctrl moves every
            // selected element 10 units right.
            var step = controlKeyPressed ? 1 : KeyMoveStep;
            switch (key)
            {
                case KeyboardKey.Left: MoveSelection(-step, 0); break;
                case KeyboardKey.Right: MoveSelection(step, 0); break;
                case KeyboardKey.Up: MoveSelection(0, -step); break;
                case KeyboardKey.Down: MoveSelection(0, step); break;
                // Other keys return before OnChanged, so they record nothing.
                default: return;
            }

            // Each arrow press is its own undo step.
            OnChanged();
        }

        internal void OnElementPressed(object element) => _pressedElement = element;

        /// <summary>
        /// Starts drawing a connection; the pins it can end on are highlighted until it stops.
        /// </summary>
        internal void OnConnectionPointPressed(ConnectionPointView point)
        {
            // Stored so the plain press that follows treats this as a pin press.
            _pressedElement = point;
            ConnectionManager.Start(point, point.AbsolutePosition);
            foreach (var view in PointViews)
            {
                // Highlights each other pin that CanConnect would accept with this one.
                view.IsHighlighted = view != point && CanConnect(point.ConnectionPoint, view.ConnectionPoint);
            }
        }

        private void StopConnecting()
        {
            ConnectionManager.Stop();
            foreach (var view in PointViews)
            {
                view.IsHighlighted = false;
            }
        }

        internal void OnConnectionPointReleased(ConnectionPointView point)
        {
            // Needs a drag that started on another pin; Connect checks the rules again.
            if (ConnectionManager.StartPoint is ConnectionPointView start && start != point)
            {
                Connect(start.ConnectionPoint, point.ConnectionPoint);
            }

            // Highlights clear whether or not a net was made.
            StopConnecting();
        }
        #endregion

        #region Editing
        private void MoveSelection(double dx, double dy)
        {
            // Nets have no position of their own; after blocks, boxes and connectors move, every
            // net view is refreshed to follow its ends.
            foreach (var element in SelectedElements.ToList())
            {
                switch (element)
                {
                    case BlockView b: b.MoveBy(dx, dy); break;
                    case CommentBoxView c: c.MoveBy(dx, dy); break;
                    case InternalConnectorView i: i.MoveBy(dx, dy); break;
                }
            }

            RefreshNets();
        }

        internal void RefreshNets()
        {
            foreach (NetView net in NetViews) net.RaiseConfigurationChanged();
        }

        internal void OnBlockGeometryChanged(BlockView block)
        {
            RefreshNets();
            OnChanged();
        }

        /// <summary>
        /// Joins an output to an input of the same signal type: the input joins the output's net,
        /// or a new net. An input takes one net only; anything else is refused. An unconnected
        /// internal connector's pin first turns to suit a block's pin.
        /// </summary>
        private void Connect(ConnectionPoint first, ConnectionPoint second)
        {
            if (!CanConnect(first, second))
            {
                return;
            }

            // At most one of the two pairs adapts, because Adapts needs the pin to have no block
            // and the other pin to have one. The adapting pin takes the direction opposite to the
            // block pin, and the block pin's signal type.
            foreach (var (pin, other) in new[] { (first, second), (second, first) })
            {
                if (Adapts(pin, other))
                {
                    pin.Direction = Opposite(other.Direction);
                    pin.SignalType = other.SignalType;
                    ViewOf(pin)?.RaiseArrowDirectionChanged();
                }
            }

            // After adapting, exactly one side is an output, since CanConnect required the
            // directions to differ.
            var source = first.Direction == SignalDirection.Out ? first : second;
            var target = source == first ? second : first;

            // A source has one net: a new target joins it, and otherwise a net is made.
            var net = Model.Nets.FirstOrDefault(n => n.Source == source);
            if (net == null)
            {
                net = new Net { Source = source };
                net.Targets.Add(target);
                Model.Nets.Add(net);
                AddView(net);
            }
            else
            {
                net.Targets.Add(target);
                NetViews.Cast<NetView>().First(v => v.Net == net).RaiseConfigurationChanged();
                RaiseConnectionStateChanged(net);
            }

            OnChanged();
        }

        /// <summary>
        /// Whether the rules of Connect let these pins be joined.
        /// </summary>
        private bool CanConnect(ConnectionPoint first, ConnectionPoint second)
        {
            // Works out the directions the pins would have after adapting, without changing them.
            // Take a block's Data output and an unconnected connector pin: the connector adapts,
            // its direction counts as In, and the type check is passed by adapting.
            bool firstAdapts = Adapts(first, second), secondAdapts = Adapts(second, first);
            var firstDirection = firstAdapts ? Opposite(second.Direction) : first.Direction;
            var secondDirection = secondAdapts ? Opposite(first.Direction) : second.Direction;
            // The input side must not already be a target of any net. Two pins of one block are
            // refused; two connector pins, having no block, pass that test.
            var target = firstDirection == SignalDirection.In ? first : second;
            return firstDirection != secondDirection && (firstAdapts || secondAdapts || first.SignalType == second.SignalType)
                && !Model.Nets.Any(n => n.Targets.Contains(target)) && (first.Block == null || first.Block != second.Block);
        }

        /// <summary>
        /// An unconnected internal connector's pin turns to suit a block's pin.
        /// </summary>
        private bool Adapts(ConnectionPoint pin, ConnectionPoint other) => pin.Block == null && other.Block != null && !IsConnected(pin);

        private static SignalDirection Opposite(SignalDirection direction) => direction == SignalDirection.Out ? SignalDirection.In : SignalDirection.Out;

        private void RaiseConnectionStateChanged(Net net)
        {
            // The source and each target are refreshed; a pin without a view is skipped.
            foreach (var point in net.Targets.Append(net.Source))
            {
                ViewOf(point)?.RaiseConnectionStateChanged();
            }
        }

        /// <summary>
        /// Places a block, or an internal connector, from the palette where it was dropped.
        /// </summary>
        public void CreateBlockFromDragData(BlockDragData dragData, HighPrecisionPoint position)
        {
            // Subtracts where the block was grabbed, so it lands under the pointer as held:
            // dropped at (300,200) with a grab at (20,10), its top-left is (280,190).
            var topLeft = new Position(position.X - dragData.Correction.X, position.Y - dragData.Correction.Y);
            switch (dragData.Entry)
            {
                case SimpleBlockLibraryEntry entry:
                    // The Id is one more than the highest, or 1 on an empty diagram. A sequenced
                    // block goes last in the order (4 when three are sequenced), and other blocks
                    // get 0.
                    var block = new BlockInstantiation(entry.Block, topLeft, System.LuaService)
                    {
                        Id = Model.Blocks.Select(b => b.Id).DefaultIfEmpty(0).Max() + 1,
                        SequenceNumber = entry.Block.HasSequenceNumber ? Model.Blocks.Count(b => b.Definition.HasSequenceNumber) + 1 : 0
                    };
                    Model.Blocks.Add(block);
                    AddView(block);
                    break;
                case InternalConnectorLibraryEntry entry:
                    var connector = new InternalConnector(entry.Name, topLeft);
                    Model.InternalConnectors.Add(connector);
                    AddView(connector);
                    break;
                // Composite entries, like any other entry, add nothing and record nothing.
                default:
                    return;
            }

            OnChanged();
        }

        public void CreateCommentBox(HighPrecisionPoint position)
        {
            var commentBox = new CommentBox { Position = new Position(position.X, position.Y) };
            Model.CommentBoxes.Add(commentBox);
            AddView(commentBox);
            OnChanged();
        }

        /// <summary>
        /// Gives the block a new place in the evaluation order; the blocks between move up or
        /// down by one.
        /// </summary>
        internal void SetSequenceNumber(BlockView block, int sequenceNumber)
        {
            var sequenced = Model.Blocks.Where(b => b.Definition.HasSequenceNumber).OrderBy(b => b.SequenceNumber).ToList();
            // Refuses blocks without a sequence number, numbers outside 1 to the count, and the
            // block's current number.
            if (!block.HasSequenceNumber || sequenceNumber < 1 || sequenceNumber > sequenced.Count || sequenceNumber == block.SequenceNumber)
            {
                return;
            }

            // For blocks A, B, C and D numbered 1 to 4, setting D to 2 makes the list A, D, B, C,
            // so D becomes 2, B 3 and C 4.
            sequenced.Remove(block.Block);
            sequenced.Insert(sequenceNumber - 1, block.Block);
            Renumber(sequenced);
            OnChanged();
        }

        private void Renumber(List<BlockInstantiation> sequenced)
        {
            for (var i = 0; i < sequenced.Count; i++)
            {
                // Numbers the list from 1, which also closes gaps; only blocks whose number
                // changes raise an event.
                if (sequenced[i].SequenceNumber != i + 1)
                {
                    sequenced[i].SequenceNumber = i + 1;
                    BlockViews.Cast<BlockView>().First(b => b.Block == sequenced[i]).RaiseSequenceNumberChanged();
                }
            }
        }

        /// <summary>
        /// Removes the selected elements; a removed block takes its nets' ends with it.
        /// </summary>
        private void DeleteSelection()
        {
            var selected = SelectedElements.ToList();
            var blocks = selected.OfType<BlockView>().Select(b => b.Block).ToList();
            var connectors = selected.OfType<InternalConnectorView>().Select(c => c.Connector).ToList();
            // Pins on the deleted blocks and connectors; comment boxes have none.
            var removedPoints = new HashSet<ConnectionPoint>(blocks.SelectMany(b => b.ConnectionPoints).Concat(connectors.Select(c => c.ConnectionPoint)));
            // Net ends go first, while the pin views still exist to show the new connection state;
            // selected nets are removed here too, as the switch below has no net case.
            RemoveNetEnds(removedPoints, true);
            foreach (var view in selected)
            {
                switch (view)
                {
                    case BlockView b: Model.Blocks.Remove(b.Block); BlockViews.Remove(b); break;
                    case CommentBoxView c: Model.CommentBoxes.Remove(c.CommentBox); CommentBoxViews.Remove(c); break;
                    case InternalConnectorView i: Model.InternalConnectors.Remove(i.Connector); InternalConnectorViews.Remove(i); break;
                }
            }

            // Closes the gap left by deleted sequenced blocks: deleting number 2 of 1 to 4 leaves
            // 1, 2, 3.
            Renumber(Model.Blocks.Where(b => b.Definition.HasSequenceNumber).OrderBy(b => b.SequenceNumber).ToList());
            // Recording is left to the caller; Cut does it once for both the copy and the delete.
            UpdateSelectionStatus();
        }

        /// <summary>
        /// Drops the net ends on these pins, and the nets left without source or targets (and,
        /// with withSelectedNets, the selected nets).
        /// </summary>
        internal void RemoveNetEnds(ICollection<ConnectionPoint> removedPoints, bool withSelectedNets)
        {
            foreach (var netView in NetViews.Cast<NetView>().ToList())
            {
                var net = netView.Net;
                // Targets on removed pins go first, so a net whose targets were all removed is
                // then dropped for having none.
                net.Targets.RemoveAll(removedPoints.Contains);
                if ((withSelectedNets && netView.IsSelected) || removedPoints.Contains(net.Source) || net.Targets.Count == 0)
                {
                    Model.Nets.Remove(net);
                    netView.Detach();
                    NetViews.Remove(netView);
                }
                else
                {
                    netView.RaiseConfigurationChanged();
                }

                // Raised for dropped nets too, so the pins of a dropped net are still refreshed.
                RaiseConnectionStateChanged(net);
            }
        }

        public void Cut()
        {
            if (!SelectedElements.Any())
            {
                return;
            }

            // Copy, delete and one OnChanged make a cut a single undo step.
            Copy();
            DeleteSelection();
            OnChanged();
        }

        /// <summary>
        /// Puts the selected blocks, comment boxes and connectors, with the nets between them, on
        /// the clipboard.
        /// </summary>
        public void Copy()
        {
            // Only blocks, comment boxes and connectors are taken, so a selection of nets alone
            // copies nothing.
            var selected = new HashSet<object>(SelectedElements.Select(e => e switch
            {
                BlockView b => (object)b.Block,
                CommentBoxView c => c.CommentBox,
                InternalConnectorView i => i.Connector,
                _ => null
            }).Where(e => e != null));
            if (selected.Count == 0)
            {
                return;
            }

            System.Clipboard?.SetDataObject(StorableDiagram.From(Model, selected.Contains));
            // Refreshes paste availability right after the clipboard changed.
            UpdateEditOptions();
        }

        /// <summary>
        /// Adds the clipboard's elements beside where they were copied and selects them.
        /// </summary>
        public void Paste()
        {
            var stored = System.Clipboard?.GetDataObject<StorableDiagram>();
            if (stored == null)
            {
                return;
            }

            // Pasted elements sit PasteOffset (20 units) from the copied ones, and each gets a
            // view.
            var added = stored.AddTo(Model, System.FindSimpleBlock, System.LuaService, PasteOffset);
            var views = added.Select(AddView).ToList();
            // Nets are left out of the new selection, so the pasted blocks, boxes and connectors
            // can be moved as a group.
            SelectOnly(views.Where(v => !(v is NetView)));
            OnChanged();
        }

        /// <summary>
        /// Every change of content comes here: it is recorded for undo and errors are refreshed.
        /// </summary>
        internal void OnChanged() => System.OnDiagramChanged(this);
        #endregion
    }
}
