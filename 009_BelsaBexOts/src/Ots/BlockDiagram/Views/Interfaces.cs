/*
 * Interfaces through which renderers read diagram elements and report mouse input. Each gives the
 * state to draw, events raised when that state changes, and Notify methods that renderers call on
 * presses, releases, moves and double clicks. Blocks, connection points, nets, comment boxes and
 * named connectors each have one. Line and junction views are read-only geometry that a net view
 * supplies for drawing.
 */
using System;
using System.Collections.Generic;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// Passes both the block and the property, so one handler can serve every property of every
    /// block.
    /// </summary>
    public delegate void PropertyValueChangedHandler(IBlockView block, IPropertyView property);

    /// <summary>
    /// A block as its renderer sees it. Positions passed to the Notify methods are in block
    /// units from the block's top-left corner.
    /// </summary>
    public interface IBlockView
    {
        event EventHandler ConfigurationChanged;
        event EventHandler<TextChangedEventArgs> DescriptionChanged;
        event EventHandler<ErrorStateChangedEventArgs> ErrorStateChanged;
        event EventHandler<FoundStateChangedEventArgs> FoundStateChanged;
        /// <summary>
        /// The event data carries the new position, so handlers need not read Position again.
        /// </summary>
        event EventHandler<PointEventArgs> Moved;
        event EventHandler NameChanged;
        event PropertyValueChangedHandler PropertyValueChanged;
        event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;
        event EventHandler<NewSequenceNumberEventArgs> SequenceNumberChanged;
        event EventHandler<SimulationStateChangedEventArgs> SimulationStateChanged;

        BlockInstantiation Block { get; }
        IReadOnlyList<IConnectionPointView> ConnectionPoints { get; }
        string Description { get; set; }
        bool HasSequenceNumber { get; }
        double Height { get; }
        bool IsFlipped { get; set; }
        bool IsSelected { get; }
        bool IsShowingError { get; }
        bool IsSimulationRunning { get; }
        int MaxSequenceNumber { get; }
        IReadOnlyList<IConnectorView> MultiPointConnectorViews { get; }
        string Name { get; }
        HighPrecisionPoint Position { get; }
        IReadOnlyList<IPropertyView> Properties { get; }
        int SequenceNumber { get; set; }
        bool ShowFound { get; }
        SymbolGeometry Symbol { get; }
        BlockType Type { get; }
        double Width { get; }

        void FindBlocks();
        void HideFoundBlocks();
        void NotifyLeftMouseButtonPressed(HighPrecisionPoint position);
        void NotifyLeftMouseButtonReleased(HighPrecisionPoint position);
        void NotifyMouseDoubleClick();
    }

    public interface IConnectionPointView
    {
        /// <summary>
        /// The direction in which a pin's arrow is drawn, read from DrawingDirection.
        /// </summary>
        enum ArrowDirection
        {
            Left,
            Right
        }

        /// <summary>
        /// The side of its block that a pin sits on; NetView uses it to send a net's trunk left or
        /// right.
        /// </summary>
        enum BlockSide
        {
            Left,
            Right
        }

        event EventHandler ArrowDirectionChanged;
        event EventHandler ConnectionStateChanged;
        event EventHandler<ErrorStateChangedEventArgs> ErrorStateChanged;
        event EventHandler HighlightStateChanged;
        event EventHandler UnconnectedStateChanged;
        /// <summary>
        /// The event data carries the new value of the signal.
        /// </summary>
        event EventHandler<ConnectorValueChangedEventArgs> ValueChanged;

        bool CanMarkIntentionallyUnconnected { get; }
        ConnectionPoint ConnectionPoint { get; }
        ArrowDirection DrawingDirection { get; }
        bool IsConnected { get; }
        bool IsHighlighted { get; }
        bool IsIntentionallyUnconnected { get; set; }
        bool IsShowingError { get; }
        bool IsSimulationRunning { get; }
        string Name { get; }
        HighPrecisionPoint RelativePosition { get; }
        BlockSide Side { get; }
        SignalDirection SignalDirection { get; }
        SignalType SignalType { get; }

        void NotifyConnectionPointLength(double length);
        void NotifyLeftMouseButtonPressed();
        void NotifyLeftMouseButtonReleased();
    }

    public interface ILineView
    {
        HighPrecisionPoint StartPosition { get; }
        HighPrecisionPoint EndPosition { get; }
        bool IsSelected { get; }
    }

    public interface IJunctionView
    {
        HighPrecisionPoint Position { get; }
    }

    public interface INetView
    {
        event EventHandler ConfigurationChanged;
        event EventHandler SelectionStateChanged;
        event EventHandler<SimulationStateChangedEventArgs> SimulationStateChanged;
        /// <summary>
        /// In NetView this is raised whenever the net's source value changes and carries the value
        /// read at that moment.
        /// </summary>
        event EventHandler<ConnectorValueChangedEventArgs> ValueChanged;

        bool IsSimulationRunning { get; }
        /// <summary>
        /// In NetView this is true when the first target pin lies left of the trunk, and false for
        /// a net with no targets.
        /// </summary>
        bool IsValueFlipped { get; }
        /// <summary>
        /// In NetView there is one junction, at the trunk end, when the net has more than one
        /// target and none otherwise.
        /// </summary>
        IReadOnlyList<IJunctionView> Junctions { get; }
        /// <summary>
        /// In NetView the lines are worked out again on every read, so they follow any pin that has
        /// moved.
        /// </summary>
        IReadOnlyList<ILineView> Lines { get; }
        SignalType SignalType { get; }
        ValueWithStatus Value { get; }
        string ValueAsString { get; }
        HighPrecisionPoint ValuePosition { get; }

        /// <summary>
        /// Every net Notify method also passes the line that was hit, since one net is drawn as
        /// several lines.
        /// </summary>
        void NotifyMouseDoubleClicked(ILineView lineView, HighPrecisionPoint position);
        void NotifyMouseLeftButtonPressed(ILineView lineView, HighPrecisionPoint position);
        void NotifyMouseLeftButtonReleased(ILineView lineView, HighPrecisionPoint position);
    }

    public interface ICommentBoxView
    {
        event EventHandler BorderVisibilityChanged;
        /// <summary>
        /// In CommentBoxView this is raised by MoveBy and by resizes that move the top-left corner.
        /// </summary>
        event EventHandler<PointEventArgs> Moved;
        event EventHandler SelectionStateChanged;
        event EventHandler<SizeChangedEventArgs> SizeChanged;
        event EventHandler<TextChangedEventArgs> TextChanged;

        bool CanHideBorder { get; }
        double Height { get; }
        bool IsBorderVisible { get; set; }
        bool IsSelected { get; }
        /// <summary>
        /// Write-only; the renderer sets it while the text is being edited.
        /// </summary>
        bool IsTextEditInProgress { set; }
        HighPrecisionPoint Position { get; }
        string Text { get; set; }
        double Width { get; }

        /// <summary>
        /// A resize is this press, then NotifyMouseMoved calls, then NotifyLeftMouseButtonReleased;
        /// all the points are diagram points.
        /// </summary>
        void NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles handle, HighPrecisionPoint position);
        void NotifyLeftMouseButtonPressed(HighPrecisionPoint position);
        void NotifyLeftMouseButtonReleased(HighPrecisionPoint position);
        void NotifyMouseMoved(HighPrecisionPoint position);
    }

    public interface IInternalConnectorView
    {
        /// <summary>
        /// Carries no point; handlers read Position for the new place.
        /// </summary>
        event EventHandler Moved;
        event EventHandler<TextChangedEventArgs> NameChanged;
        event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;

        /// <summary>
        /// The single pin that a net can end on.
        /// </summary>
        IConnectionPointView ConnectionPoint { get; }
        bool IsSelected { get; }
        bool IsSimulationRunning { get; }
        string Name { get; set; }
        HighPrecisionPoint Position { get; }

        void NotifyLeftMouseButtonPressed(HighPrecisionPoint position);
        void NotifyLeftMouseButtonReleased(HighPrecisionPoint position);
        void NotifyMouseDoubleClick();
    }

    /// <summary>
    /// A group of pins whose number the user can change.
    /// </summary>
    public interface IConnectorView
    {
        int ConnectionPointCount { get; set; }
        string Direction { get; }
        int MaxConnectionPoints { get; }
        int MinConnectionPoints { get; }
    }

    public interface IPropertyView
    {
        string Name { get; }

        /// <summary>
        /// The value as text, cut to fit on a block.
        /// </summary>
        string LimitedLengthValue { get; }
    }
}
