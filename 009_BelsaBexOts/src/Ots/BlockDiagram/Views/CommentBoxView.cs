/*
 * Keeps the view state of two diagram elements, a comment box and a named connector, in step with
 * their model objects and tells renderers of each change through events. Property setters write to
 * the model only when the value differs, then raise the matching event and, for model data, call
 * Diagram.OnChanged. A comment box resize runs in three calls: a handle press stores the handle
 * and the point, each mouse move reshapes the box by the distance moved, and the release ends the
 * resize. Presses on either element go to the diagram through OnElementPressed, and MoveBy shifts
 * an element by an offset.
 */
using System;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// A text box on a diagram, moved like a block and resized by its eight handles.
    /// </summary>
    public class CommentBoxView : ICommentBoxView
    {
        /// <summary>
        /// Smallest width and height a resize leaves.
        /// </summary>
        public const double MinimumSize = 20;

        /// <summary>
        /// Compass points in clockwise order from the top edge; each names the side or pair of
        /// sides that NotifyMouseMoved moves.
        /// </summary>
        public enum Handles
        {
            N,
            Ne,
            E,
            Se,
            S,
            Sw,
            W,
            Nw
        }

        /// <summary>
        /// Not stored in the model, so a selection change raises SelectionStateChanged but does not
        /// call Diagram.OnChanged.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Set only between a handle press and the next left button release; while it is null,
        /// NotifyMouseMoved does nothing.
        /// </summary>
        private Handles? _resizeHandle;
        /// <summary>
        /// The last diagram point seen during a resize, so each move applies only the distance
        /// since the previous move.
        /// </summary>
        private HighPrecisionPoint _resizeLast;

        public CommentBoxView(CommentBox commentBox, BlockDiagramView diagram)
        {
            CommentBox = commentBox;
            Diagram = diagram;
        }

        public event EventHandler BorderVisibilityChanged;
        public event EventHandler<PointEventArgs> Moved;
        public event EventHandler SelectionStateChanged;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public CommentBox CommentBox { get; }

        internal BlockDiagramView Diagram { get; }

        public bool CanHideBorder => true;

        /// <summary>
        /// Built anew from the model's position on every read.
        /// </summary>
        public HighPrecisionPoint Position => new HighPrecisionPoint(CommentBox.Position.X, CommentBox.Position.Y);

        public double Width => CommentBox.Width;

        public double Height => CommentBox.Height;

        public bool IsBorderVisible
        {
            get => CommentBox.IsBorderVisible;
            set
            {
                if (CommentBox.IsBorderVisible != value)
                {
                    CommentBox.IsBorderVisible = value;
                    BorderVisibilityChanged?.Invoke(this, EventArgs.Empty);
                    Diagram.OnChanged();
                }
            }
        }

        public string Text
        {
            get => CommentBox.Text;
            set
            {
                if (CommentBox.Text != value)
                {
                    CommentBox.Text = value;
                    TextChanged?.Invoke(this, new TextChangedEventArgs(value));
                    Diagram.OnChanged();
                }
            }
        }

        public bool IsTextEditInProgress
        {
            // Write-only; it only forwards the flag to the diagram.
            set => Diagram.IsCommentBoxEdited = value;
        }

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

        /// <summary>
        /// Starts a resize; position is on the diagram.
        /// </summary>
        public void NotifyHandleLeftMouseButtonPressed(Handles handle, HighPrecisionPoint position)
        {
            _resizeHandle = handle;
            _resizeLast = position;
        }

        /// <summary>
        /// A press on the body, not on a handle, is handed to the diagram; no resize starts.
        /// </summary>
        public void NotifyLeftMouseButtonPressed(HighPrecisionPoint position) => Diagram.OnElementPressed(this);

        public void NotifyLeftMouseButtonReleased(HighPrecisionPoint position)
        {
            // A release ends a resize and reports the diagram as changed once, instead of on every
            // move; a release without a resize does nothing.
            if (_resizeHandle != null)
            {
                _resizeHandle = null;
                Diagram.OnChanged();
            }
        }

        /// <summary>
        /// Resizes while a handle is held; position is on the diagram.
        /// </summary>
        public void NotifyMouseMoved(HighPrecisionPoint position)
        {
            if (_resizeHandle is not Handles handle)
            {
                return;
            }

            // Measured from the last move, not from the press point.
            double dx = position.X - _resizeLast.X, dy = position.Y - _resizeLast.Y;
            // This point advances even when a side is clamped below, so movement past the minimum
            // is not stored up; moving back starts resizing at once.
            _resizeLast = position;
            double left = CommentBox.Position.X, top = CommentBox.Position.Y;
            double right = left + Width, bottom = top + Height;
            // A handle is never in both the west and the east group, or in both the north and the
            // south group, so each clamp uses the opposite side as it was before this move.
            // Example: left 100, width 50, dx 40 on W gives min(140, 130) = 130 and a width of 20.
            if (handle is Handles.W or Handles.Nw or Handles.Sw) left = Math.Min(left + dx, right - MinimumSize);
            if (handle is Handles.E or Handles.Ne or Handles.Se) right = Math.Max(right + dx, left + MinimumSize);
            if (handle is Handles.N or Handles.Ne or Handles.Nw) top = Math.Min(top + dy, bottom - MinimumSize);
            if (handle is Handles.S or Handles.Se or Handles.Sw) bottom = Math.Max(bottom + dy, top + MinimumSize);
            // Only west or north handles move the top-left corner, so dragging E, S or Se raises
            // no Moved.
            if (left != CommentBox.Position.X || top != CommentBox.Position.Y)
            {
                CommentBox.Position = new Position(left, top);
                Moved?.Invoke(this, new PointEventArgs(Position));
            }

            CommentBox.Width = right - left;
            CommentBox.Height = bottom - top;
            // Raised on every move of a held handle, even when a clamp leaves the size as it was.
            SizeChanged?.Invoke(this, new SizeChangedEventArgs(Width, Height));
        }

        internal void MoveBy(double dx, double dy)
        {
            // Unlike the setters and the end of a resize, this does not call Diagram.OnChanged.
            CommentBox.Position = new Position(CommentBox.Position.X + dx, CommentBox.Position.Y + dy);
            Moved?.Invoke(this, new PointEventArgs(Position));
        }
    }

    /// <summary>
    /// A named connector: a labelled pin on the diagram that a net can end on.
    /// </summary>
    public class InternalConnectorView : IInternalConnectorView
    {
        /// <summary>
        /// The connector's size on the diagram; its pin sits halfway down its left or right side.
        /// </summary>
        public const double Width = 60, Height = 20;

        private bool _isSelected;
        private bool _isSimulationRunning;

        public InternalConnectorView(InternalConnector connector, BlockDiagramView diagram)
        {
            Connector = connector;
            Diagram = diagram;
            // The pin view gets a back link to this connector view; it is built once and kept for
            // the life of the view.
            ConnectionPoint = new ConnectionPointView(connector.ConnectionPoint, null) { Connector = this };
        }

        public event EventHandler Moved;
        public event EventHandler<TextChangedEventArgs> NameChanged;
        public event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;

        public InternalConnector Connector { get; }

        internal BlockDiagramView Diagram { get; }

        public IConnectionPointView ConnectionPoint { get; }

        public HighPrecisionPoint Position => new HighPrecisionPoint(Connector.Position.X, Connector.Position.Y);

        public string Name
        {
            get => Connector.Name;
            set
            {
                if (Connector.Name != value)
                {
                    Connector.Name = value;
                    NameChanged?.Invoke(this, new TextChangedEventArgs(value));
                    Diagram.OnChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            internal set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Unlike the comment box, this event carries the new state.
                    SelectionStateChanged?.Invoke(this, new SelectionStateChangedEventArgs(value));
                }
            }
        }

        public bool IsSimulationRunning
        {
            get => _isSimulationRunning;
            // Setting this raises no event, so renderers see the new value only when they read it.
            internal set => _isSimulationRunning = value;
        }

        public void NotifyLeftMouseButtonPressed(HighPrecisionPoint position) => Diagram.OnElementPressed(this);

        public void NotifyLeftMouseButtonReleased(HighPrecisionPoint position)
        {
        }

        /// <summary>
        /// The renderer opens its name dialog on a double click; the connector does nothing.
        /// </summary>
        public void NotifyMouseDoubleClick()
        {
        }

        internal void MoveBy(double dx, double dy)
        {
            Connector.Position = new Position(Connector.Position.X + dx, Connector.Position.Y + dy);
            // Carries no point; handlers read Position for the new place.
            Moved?.Invoke(this, EventArgs.Empty);
        }
    }
}
