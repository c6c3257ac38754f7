/*
 * Hosts an editable block diagram in WPF and keeps its canvases in step with a BlockDiagramView
 * model. Assigning DiagramView builds one graphic per existing block, internal connector, net and
 * comment box, then subscribes to the model's collection events so graphics are added and removed
 * as the model changes. Mouse, keyboard, drag-drop and context-menu input is converted to model
 * positions and forwarded to the view's Notify methods. The control itself handles right-button
 * panning, edge auto-scrolling on a timer, and drawing the connection rubber band and selection
 * box on an overlay canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using IxviVelStudio2.Extensions;
using BelsaBex.Collections;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Managers;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;

namespace IxviVelStudio2.BlockDiagram.Views
{
    public partial class BlockDiagramGraphic : UserControl
    {
        /// <summary>
        /// Edge the pointer has crossed while the left button is held; the auto-scroll timer reads
        /// it on each tick.
        /// </summary>
        private enum ScrollDirection
        {
            None,
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Gap between the background canvas edge and the paper rectangle on each side.
        /// </summary>
        public const double                                                              PaperMargin = 20;
        /// <summary>
        /// Distance the pointer must move, in X or in Y, after a right-button press before the
        /// press becomes a pan.
        /// </summary>
        private const double                                                             MoveThreshold = 3;
        /// <summary>
        /// With a 0.025 s interval the timer fires 40 times a second, so auto-scroll moves 40 × 10
        /// = 400 units per second.
        /// </summary>
        private const double                                                             AutoScrollIncrement = 10;
        private const double                                                             AutoScrollInterval = 0.025;

        /// <summary>
        /// Runs only while a left-button drag is outside the scroll viewer; started and stopped by
        /// OnMouseMove and stopped on left-button release.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer                        autoScrollTimer;
        /// <summary>
        /// Pointer position captured when the context menu opens, so a comment box is placed where
        /// the user right-clicked rather than where the menu item was clicked.
        /// </summary>
        private Point                                                                    _addCommentBoxPoint;
        private ScrollDirection                                                          _autoScrollDirection;
        private BlockDiagramView                                                         _diagramView;
        /// <summary>
        /// Panning state runs initiated, then moving: _movingCanvasInitiated is set on right-button
        /// press and _movingCanvas once the pointer passes MoveThreshold.
        /// </summary>
        private bool                                                                     _movingCanvas;
        /// <summary>
        /// Grab position and initial offsets are taken relative to the scroll viewer, so the pan
        /// distance is independent of the scrolled canvas.
        /// </summary>
        private Point                                                                    _movingCanvasGrabPosition;
        private double                                                                   _movingCanvasInitialScrollX;
        private double                                                                   _movingCanvasInitialScrollY;
        private bool                                                                     _movingCanvasInitiated;
        private Line                                                                     _rubberBandLine;
        private Point                                                                    _rubberBandStartPoint;
        private Rectangle                                                                _selectionBoxRectangle;
        private Point                                                                    _selectionBoxStartPoint;
        /// <summary>
        /// These flags make OnMouseMove redraw the rubber band or selection box on every move
        /// between the manager's show and hide events.
        /// </summary>
        private bool                                                                     _showRubberBand;
        private bool                                                                     _showSelectionBox;

        /// <summary>
        /// Each map lets a removal event find the graphic created for a view; keys are the view
        /// objects the model reports in its Added and Removed events.
        /// </summary>
        private readonly Dictionary<IBlockView, UserControl>                             _blockViewGraphicMap      = new Dictionary<IBlockView, UserControl>();
        private readonly Dictionary<ICommentBoxView, CommentBoxGraphic>                  _commentBoxViewGraphicMap = new Dictionary<ICommentBoxView, CommentBoxGraphic>();
        private readonly Dictionary<IInternalConnectorView, InternalConnectorGraphic>    _connectorViewGraphicMap  = new Dictionary<IInternalConnectorView, InternalConnectorGraphic>();
        private readonly Dictionary<INetView, NetGraphic>                                _netViewGraphicMap        = new Dictionary<INetView, NetGraphic>();

        /// <summary>
        /// Handlers throughout the control dereference _diagramView, so this must be assigned
        /// before user input arrives.
        /// </summary>
        public BlockDiagramView                                                         DiagramView
        {
            get
            {
                return _diagramView;
            }
            set
            {
                _diagramView = value;

                // Children are added in the order blocks, connectors, nets, comment boxes; at
                // equal ZIndex later children draw on top.
                foreach (IBlockView blockView in _diagramView.BlockViews)
                {
                    UserControl blockGraphic = CreateBlockGraphic(blockView);
                    this.mainCanvas.Children.Add(blockGraphic);
                    // Dictionary.Add throws if the same view is already mapped, so a view may
                    // appear only once per collection.
                    _blockViewGraphicMap.Add(blockView, blockGraphic);
                }
                foreach (IInternalConnectorView connectorView in _diagramView.InternalConnectorViews)
                {
                    InternalConnectorGraphic connectorGraphic = new InternalConnectorGraphic(connectorView, true);
                    this.mainCanvas.Children.Add(connectorGraphic);
                    _connectorViewGraphicMap.Add(connectorView, connectorGraphic);
                }
                foreach (INetView netView in _diagramView.NetViews)
                {
                    NetGraphic netGraphic = new NetGraphic(netView);
                    this.mainCanvas.Children.Add(netGraphic);
                    _netViewGraphicMap.Add(netView, netGraphic);
                }
                foreach (ICommentBoxView commentBoxView in _diagramView.CommentBoxViews)
                {
                    CommentBoxGraphic commentBoxGraphic = new CommentBoxGraphic(commentBoxView);
                    this.mainCanvas.Children.Add(commentBoxGraphic);
                    _commentBoxViewGraphicMap.Add(commentBoxView, commentBoxGraphic);
                }

                // The rubber band and selection box are created before subscribing, so the show
                // events always find them in place.
                SetPaperSize();
                CreateRubberBand();
                CreateSelectionBox();

                _diagramView.BlockViews.Added                    += OnBlockViewAdded;
                _diagramView.BlockViews.Removed                  += OnBlockViewRemoved;
                _diagramView.NetViews.Added                      += OnNetViewAdded;
                _diagramView.NetViews.Removed                    += OnNetViewRemoved;
                _diagramView.InternalConnectorViews.Added        += OnInternalConnectorViewAdded;
                _diagramView.InternalConnectorViews.Removed      += OnInternalConnectorViewRemoved;
                _diagramView.CommentBoxViews.Added               += OnCommentBoxViewAdded;
                _diagramView.CommentBoxViews.Removed             += OnCommentBoxViewRemoved;
                _diagramView.ConnectionManager.ShowConnectionMarker += OnShowConnectionMarker;
                _diagramView.ConnectionManager.HideConnectionMarker += OnHideConnectionMarker;
                _diagramView.SelectionManager.ShowSelectionBox   += OnShowSelectionBox;
                _diagramView.SelectionManager.HideSelectionBox   += OnHideSelectionBox;
                _diagramView.PaperChanged                        += OnPaperChanged;
                _diagramView.ZoomChanged                         += OnZoomChanged;
                _diagramView.RequestPan                          += OnRequestPan;
                _diagramView.SimulationStateChanged              += OnSimulationStateChanged;
                _diagramView.SelectionManager.EditOptionsAvailabilityChanged += OnEditOptionsAvailabilityChanged;
                _diagramView.BlockOrderChanged                   += OnBlockOrderChanged;
            }
        }
        public string                                                                    ImagePath { get; }
        
        /// <summary>
        /// Input handlers are split: left-button, drag-drop and context-menu events come from
        /// mainCanvas, while right-button, move and wheel events come from backgroundCanvas.
        /// </summary>
        public BlockDiagramGraphic(string imagePath)
        {
            this.ImagePath = imagePath;
            this.InitializeComponent();

            this.autoScrollTimer                    =  new System.Windows.Threading.DispatcherTimer();
            this.autoScrollTimer.Tick               += this.OnAutoScrollTimerTick;
            // A fixed short interval gives steady auto-scroll speed regardless of how often the
            // mouse moves.
            this.autoScrollTimer.Interval           =  TimeSpan.FromSeconds(AutoScrollInterval);

            this.mainCanvas.Drop                    += this.OnDrop;
            this.mainCanvas.DragEnter               += this.OnDragEnter;

            this.mainCanvas.MouseEnter              += this.OnMouseEnter;
            this.mainCanvas.MouseLeave              += this.OnMouseLeave;
            this.mainCanvas.PreviewMouseLeftButtonDown  += this.OnPreviewMouseLeftButtonDown;
            this.mainCanvas.MouseLeftButtonDown     += this.OnMouseLeftButtonDown;
            this.mainCanvas.PreviewMouseLeftButtonUp    += this.OnPreviewMouseLeftButtonUp;
            this.mainCanvas.MouseLeftButtonUp       += this.OnMouseLeftButtonUp;

            this.backgroundCanvas.MouseRightButtonDown  += this.OnMouseRightButtonDown;
            this.backgroundCanvas.MouseRightButtonUp    += this.OnMouseRightButtonUp;
            this.backgroundCanvas.MouseMove         += this.OnMouseMove;
            this.backgroundCanvas.PreviewMouseWheel += this.OnMouseWheel;

            // Preview keydown lets arrow keys reach the model before the scroll viewer uses them
            // for scrolling.
            this.scrollViewer.PreviewKeyDown        += this.OnScrollViewerKeyDown;

            this.cutMenuItem.Click                  += this.OnCutMenuItemClick;
            this.copyMenuItem.Click                 += this.OnCopyMenuItemClick;
            this.pasteMenuItem.Click                += this.OnPasteMenuItemClick;

            this.mainCanvas.ContextMenuOpening      += this.OnContextMenuOpening;
            this.createCommentBoxItem.Click         += this.OnCreateCommentBoxItemClick;
        }

        private void OnSimulationStateChanged(object sender, SimulationStateChangedEventArgs e)
        { 
            // Disables every comment box graphic currently mapped while the simulation runs and
            // re-enables them when it stops.
            foreach(var commentBox in _commentBoxViewGraphicMap.Values)
            {
                commentBox.IsEnabled = !e.IsRunning;
            }
        }

        private void OnZoomChanged(object sender, EventArgs e)
        {
            // A LayoutTransform, unlike a RenderTransform, changes the measured size, so the
            // scroll viewer's extent grows and shrinks with the zoom factor.
            this.backgroundCanvas.LayoutTransform = new ScaleTransform(this.DiagramView.ZoomFactor, this.DiagramView.ZoomFactor);
        }


        /// <summary>
        /// Offsets are reduced by the distance, so a positive distanceX of 30 moves the horizontal
        /// offset from 100 to 70 and the content appears to shift right.
        /// </summary>
        private void OnRequestPan(double distanceX, double distanceY)
        {
            this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset - distanceX);
            this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset - distanceY);
        }


        private void OnPaperChanged(BlockDiagramView diagramView)
        {
            this.SetPaperSize();
        }


        private void OnShowConnectionMarker(object sender, PointEventArgs e)
        {
            // The marker starts at the point the manager supplies and ends at the current pointer;
            // OnMouseMove keeps the end point following the pointer.
            _rubberBandStartPoint = e.Position.GetPoint();
            _showRubberBand = true;

            this.ShowRubberBand(_rubberBandStartPoint, Mouse.GetPosition(this.mainCanvas));
        }
        
        
        private void OnHideConnectionMarker(object sender, EventArgs e)
        {
            _showRubberBand = false;
            this.HideRubberBand();
        }

        
        private void OnShowSelectionBox(object sender, PointEventArgs e)
        {
            // Same pattern as the rubber band: fixed start corner from the manager, opposite
            // corner tracking the pointer.
            _selectionBoxStartPoint = e.Position.GetPoint();
            _showSelectionBox = true;

            this.ShowSelectionBox(_selectionBoxStartPoint, Mouse.GetPosition(this.mainCanvas));
        }


        private void OnHideSelectionBox(object sender, EventArgs e)
        {
            _showSelectionBox = false;
            this.HideSelectionBox();
        }


        private void OnCutMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            _diagramView.Cut();
        }


        private void OnCopyMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            _diagramView.Copy();
        }


        private void OnPasteMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            _diagramView.Paste();
        }

        
        private void OnCreateCommentBoxItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // Uses the point recorded in OnContextMenuOpening, converted to the model's position
            // type.
            _diagramView.CreateCommentBox(_addCommentBoxPoint.GetPosition());
        }


        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            // During a simulation the menu is hidden rather than cancelled, so none of its items
            // can be used.
            if(_diagramView.IsSimulationRunning)
                contextMenu.Visibility = Visibility.Hidden;
            else
                contextMenu.Visibility = Visibility.Visible;
            // Availability is read fresh from the selection manager each time the menu opens;
            // OnEditOptionsAvailabilityChanged also keeps it current while it is open.
            this.cutMenuItem.IsEnabled   = _diagramView.SelectionManager.IsCutCopyAvailable;
            this.copyMenuItem.IsEnabled  = _diagramView.SelectionManager.IsCutCopyAvailable;
            this.pasteMenuItem.IsEnabled = _diagramView.SelectionManager.IsPasteAvailable;

            _addCommentBoxPoint          = Mouse.GetPosition(this.mainCanvas);
        }


        private void OnEditOptionsAvailabilityChanged(object sender, EditOptionsAvailabilityChangedEventArgs e)
        {
            this.cutMenuItem.IsEnabled   = e.CutCopyAvailable;
            this.copyMenuItem.IsEnabled  = e.CutCopyAvailable;
            this.pasteMenuItem.IsEnabled = e.PasteAvailable;
        }


        /// <summary>
        /// Only data carrying the block format is offered a Copy effect; anything else, or any drag
        /// during a simulation, shows the no-drop cursor.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs eventArguments)
        {
            if(_diagramView.IsSimulationRunning)
            {
                eventArguments.Effects = DragDropEffects.None;
                return;
            }

            if (eventArguments.Data.GetDataPresent("BelsaBex.OTS.Block"))
                eventArguments.Effects = DragDropEffects.Copy;
            else 
                eventArguments.Effects = DragDropEffects.None;
        }


        private void OnDrop(object sender, DragEventArgs eventArguments)
        {
            if(_diagramView.IsSimulationRunning)
                return;

            // The format is checked again at drop time, and the as-cast returns quietly when the
            // payload is not a BlockDragData.
            if (eventArguments.Data.GetDataPresent("BelsaBex.OTS.Block"))
            {
                BlockDragData blockDragData = eventArguments.Data.GetData("BelsaBex.OTS.Block") as BlockDragData;
                if (blockDragData == null)
                    return;

                _diagramView.CreateBlockFromDragData(blockDragData, eventArguments.GetPosition(this.mainCanvas).GetPosition());
            }
        }


        /// <summary>
        /// Only Control alone counts; with Ctrl+Shift the check fails and the wheel scrolls
        /// normally. Marking the preview event handled stops the scroll viewer from also scrolling
        /// while zooming.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs eventArguments)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                _diagramView.NotifyMouseWheel(eventArguments.Delta, eventArguments.GetPosition(this.mainCanvas).GetPosition());
                eventArguments.Handled = true;
            }
        }


        /// <summary>
        /// The preview handler reaches the model before child graphics see the press;
        /// OnMouseLeftButtonDown follows only if no child handled it.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if(_diagramView.IsSimulationRunning)
                return;
             _diagramView.NotifyPreviewLeftMouseButtonPressed(eventArguments.GetPosition(this.mainCanvas).GetPosition());
              
        }


        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if(_diagramView.IsSimulationRunning)
                return;
            // The second press of a double-click is not forwarded and does not capture the mouse.
            if (eventArguments.ClickCount == 2)
                return;

            _diagramView.NotifyLeftMouseButtonPressed(eventArguments.GetPosition(this.mainCanvas).GetPosition());
            // Capture keeps mouse events coming while the pointer is outside the canvas, which the
            // auto-scroll edge detection relies on.
            Mouse.Capture(this.mainCanvas);
        }


        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if(_diagramView.IsSimulationRunning)
                return;
            Point MousePosition = eventArguments.GetPosition(this.mainCanvas);
            // Strict comparisons treat the border as outside: X = 0 or X equal to the canvas width
            // gives false.
            bool isInsideCanvas = MousePosition.X > 0 && MousePosition.X < this.mainCanvas.Width && MousePosition.Y > 0 && MousePosition.Y < this.mainCanvas.Height;

            _diagramView.NotifyPreviewLeftMouseButtonReleased(MousePosition.GetPosition(), isInsideCanvas);

            // Releasing the left button always ends auto-scroll and frees the capture taken on
            // press.
            this.autoScrollTimer.Stop();
            Mouse.Capture(null);
        }


        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if(_diagramView.IsSimulationRunning)
                return;
            _diagramView.NotifyLeftMouseButtonReleased(eventArguments.GetPosition(this.mainCanvas).GetPosition());
        }


        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // Panning is armed only when no move, connection or net operation is in progress, so a
            // right-drag never interrupts one of those.
            if (     _diagramView.MoveManager.ManagerStatus     == MoveManagerStatus.Idle
                  && _diagramView.ConnectionManager.Status      == ConnectionManagerStatus.Idle
                  && _diagramView.NetManager.Status             == MoveManagerStatus.Idle
                )
            {
                _movingCanvasInitiated     = true;
                _movingCanvas              = false;
                _movingCanvasGrabPosition  = eventArguments.GetPosition(this.scrollViewer);
                _movingCanvasInitialScrollX = this.scrollViewer.HorizontalOffset;
                _movingCanvasInitialScrollY = this.scrollViewer.VerticalOffset;
            }
            // The mouse is captured even when panning is not armed, so the matching release still
            // arrives here.
            Mouse.Capture(this.mainCanvas);
        }


        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            // A release that ended a pan is marked handled so it is not also treated as an
            // ordinary right click further along the route.
            if (_movingCanvas)
                eventArguments.Handled = true;
            _movingCanvasInitiated = false;
            _movingCanvas          = false;
            Mouse.Capture(null);
        }


        private void OnMouseMove(object sender, MouseEventArgs eventArguments)
        {
            Point MousePosition = eventArguments.GetPosition(this.scrollViewer);

            // The first branch only watches for the threshold; the move that crosses it switches
            // to panning but does not scroll yet.
            if (_movingCanvasInitiated)
            {
                // Example: grab at (100, 100), pointer at (102, 104): Y differs by 4 > 3, so
                // panning starts.
                if (   Math.Abs(MousePosition.X - _movingCanvasGrabPosition.X) > MoveThreshold
                    || Math.Abs(MousePosition.Y - _movingCanvasGrabPosition.Y) > MoveThreshold)
                {
                    _movingCanvas          = true;
                    _movingCanvasInitiated = false;
                }
            }
            else if (_movingCanvas)
            {
                if (eventArguments.RightButton == MouseButtonState.Pressed)
                {
                    // Offset = initial offset + grab − current, so dragging the pointer 50 units
                    // right lowers the horizontal offset by 50 and the content follows the
                    // pointer.
                    this.scrollViewer.ScrollToHorizontalOffset(_movingCanvasInitialScrollX + _movingCanvasGrabPosition.X - MousePosition.X);
                    this.scrollViewer.ScrollToVerticalOffset(_movingCanvasInitialScrollY + _movingCanvasGrabPosition.Y - MousePosition.Y);
                }
                else
                {
                    // If the right button was released without a button-up reaching this control,
                    // panning stops on the next move.
                    _movingCanvas = false;
                }
            }
            else
            {
                // Auto-scroll direction is picked in the order Left, Up, Right, Down, so only one
                // axis scrolls at a time; a pointer at (-5, -8) scrolls left only.
                if(eventArguments.LeftButton == MouseButtonState.Pressed)
                {
                    if (MousePosition.X < 0)
                        _autoScrollDirection = ScrollDirection.Left;
                    else if (MousePosition.Y < 0)
                        _autoScrollDirection = ScrollDirection.Up;
                    else if (MousePosition.X > this.scrollViewer.ActualWidth)
                        _autoScrollDirection = ScrollDirection.Right;
                    else if (MousePosition.Y > this.scrollViewer.ActualHeight)
                        _autoScrollDirection = ScrollDirection.Down;
                    else
                        _autoScrollDirection = ScrollDirection.None;

                    // Returning inside the viewport sets None and stops the timer; Start on an
                    // already running timer keeps it running.
                    if (_autoScrollDirection == ScrollDirection.None)
                    {
                        this.autoScrollTimer.Stop();
                    }
                    else
                    {
                        this.autoScrollTimer.Start();
                    }
                }

                // Moves are not forwarded to the model while panning or during a simulation, but
                // the overlay graphics below are still redrawn.
                if(!_diagramView.IsSimulationRunning)
                    _diagramView.NotifyMouseMoved(eventArguments.GetPosition(this.mainCanvas).GetPosition(), eventArguments.LeftButton == MouseButtonState.Pressed);
            }

            // Overlays are updated after the branch above so they follow the pointer in every
            // mode, including while panning.
            if (_showRubberBand)
                this.ShowRubberBand(_rubberBandStartPoint, Mouse.GetPosition(this.mainCanvas));

            if (_showSelectionBox)
                this.ShowSelectionBox(_selectionBoxStartPoint, Mouse.GetPosition(this.mainCanvas));

        }


        private void OnMouseEnter(object sender, MouseEventArgs eventArguments)
        {
            _diagramView.NotifyMouseEntered();
        }


        private void OnMouseLeave(object sender, MouseEventArgs eventArguments)
        {
            _diagramView.NotifyMouseLeft();
        }


        private void OnScrollViewerKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // Arrow keys are forwarded only when a selection exists; otherwise the scroll viewer
            // keeps its usual arrow-key scrolling.
            if (_diagramView.SelectionManager.Status != SelectionManagerStatus.SelectionMade)
                return;

            Key key = eventArguments.Key;

            if(key == Key.Up || key == Key.Right || key == Key.Down || key == Key.Left)
            {
                bool controlKeyPressed = Keyboard.Modifiers == ModifierKeys.Control;
                _diagramView.NotifyKeyPressed(eventArguments.Key.GetKey(), controlKeyPressed);
                // While a comment box is being edited the key is left unhandled so the text box
                // still receives it for caret movement.
                if (!_diagramView.IsCommentBoxEdited)
                    eventArguments.Handled = true;
            }
        }


        private void OnBlockViewAdded(object           sender,
                                      ItemAddedEventArgs<IBlockView> eventArguments)
        {
            UserControl blockGraphic = CreateBlockGraphic(eventArguments.Item);
            this.mainCanvas.Children.Add(blockGraphic);
            _blockViewGraphicMap.Add(eventArguments.Item, blockGraphic);
        }


        private void OnBlockViewRemoved(object                           sender,
                                        ItemRemovedEventArgs<IBlockView> eventArguments)
        {
            // The indexer throws if the view was never mapped, so every removed view must have
            // come through an Added event or the DiagramView setter.
            this.mainCanvas.Children.Remove(_blockViewGraphicMap[eventArguments.Item]);
            _blockViewGraphicMap.Remove(eventArguments.Item);
        }


        private void OnInternalConnectorViewAdded(object                              sender,
                                                  ItemAddedEventArgs<IInternalConnectorView> eventArguments)
        {
            InternalConnectorGraphic connectorGraphic = new InternalConnectorGraphic(eventArguments.Item, true);
            this.mainCanvas.Children.Add(connectorGraphic);
            _connectorViewGraphicMap.Add(eventArguments.Item, connectorGraphic);
        }


        private void OnInternalConnectorViewRemoved(object                                sender,
                                                    ItemRemovedEventArgs<IInternalConnectorView> eventArguments)
        {
            this.mainCanvas.Children.Remove(_connectorViewGraphicMap[eventArguments.Item]);
            _connectorViewGraphicMap.Remove(eventArguments.Item);
        }


        private void OnNetViewAdded(object               sender,
                                    ItemAddedEventArgs<INetView> eventArguments)
        {
            NetGraphic netGraphic = new NetGraphic(eventArguments.Item);
            this.mainCanvas.Children.Add(netGraphic);
            _netViewGraphicMap.Add(eventArguments.Item, netGraphic);
        }


        private void OnNetViewRemoved(object                             sender,
                                      ItemRemovedEventArgs<INetView> eventArguments)
        {
            this.mainCanvas.Children.Remove(_netViewGraphicMap[eventArguments.Item]);
            _netViewGraphicMap.Remove(eventArguments.Item);
        }


        private void OnCommentBoxViewAdded(object sender, ItemAddedEventArgs<ICommentBoxView> eventArguments)
        {
            CommentBoxGraphic commentBoxGraphics = new CommentBoxGraphic(eventArguments.Item);
            this.mainCanvas.Children.Add(commentBoxGraphics);
            _commentBoxViewGraphicMap.Add(eventArguments.Item, commentBoxGraphics);
        }


        private void OnCommentBoxViewRemoved(object sender, ItemRemovedEventArgs<ICommentBoxView> eventArguments)
        {
            this.mainCanvas.Children.Remove(_commentBoxViewGraphicMap[eventArguments.Item]);
            _commentBoxViewGraphicMap.Remove(eventArguments.Item);
        }


        private void OnBlockOrderChanged(object sender, EventArgs e)
        {
            // Z-indices run from −Count up to −1 in collection order: with three blocks they get
            // −3, −2, −1, so later blocks draw over earlier ones and all stay below children left
            // at the default ZIndex of 0.
            int zIndex = - this._diagramView.BlockViews.Count;
            foreach (IBlockView blockView in _diagramView.BlockViews)
            {
                this._blockViewGraphicMap[blockView].SetValue(Panel.ZIndexProperty, zIndex++);
            }
        }


        /// <summary>
        /// Picks the graphic class from the block type; each constructor receives the view and
        /// true.
        /// </summary>
        private UserControl CreateBlockGraphic(IBlockView blockView)
        {
            UserControl blockGraphic;
            switch (blockView.Type) 
            {
                case BlockType.CodeBlock:
                    blockGraphic = new LedBlock(blockView, true);
                    break;
                    
                case BlockType.OtgBlock:
                case BlockType.UserBlock:
                    // Otg and user blocks share a type branch and split on whether the model block
                    // is a switch.
                    if(blockView.Block.IsSwitch)
                    {
                        blockGraphic = new SwitchBlockGraphic(blockView, true);
                    }
                    else
                    {
                        blockGraphic = new FunctionBlockGraphic(blockView, true);
                    }
                    break;

                case BlockType.Source:
                case BlockType.Destination:
                case BlockType.AutoIoBlock:
                    // Only the first property decides the graphic; First() throws when Properties
                    // is empty.
                    if(blockView.Properties.First() is ParameterIdPropertyView)
                        blockGraphic = new ParameterInputOutput(blockView, true);
                    else
                        blockGraphic = new InputOutputGraphic(blockView, true);

                    break;
            
                case BlockType.SubdiagramInput:
                case BlockType.SubdiagramOutput:
                    blockGraphic = new LinkBlockGraphic(blockView, true);
                    break;
            
                
                default:
                    // Any block type not listed above stops graphic creation with an exception
                    // rather than leaving the block undrawn.
                    throw new ApplicationException("Unrecognised block type");
            }

            return blockGraphic;
        }


        /// <summary>
        /// Called on assignment and on every PaperChanged event, keeping the paper, the interactive
        /// canvas and the overlay the same size.
        /// </summary>
        private void SetPaperSize()
        {
            this.paperRectangle.Width = _diagramView.PaperWidth;
            this.paperRectangle.Height = _diagramView.PaperHeight;
            this.paperRectangle.SetValue(Canvas.LeftProperty, PaperMargin);
            this.paperRectangle.SetValue(Canvas.TopProperty, PaperMargin);

            // The extra 40 equals twice PaperMargin, leaving a 20-unit border on every side; a
            // 1000 × 700 paper gives a 1040 × 740 background.
            this.backgroundCanvas.Width = this.paperRectangle.Width + 40;
            this.backgroundCanvas.Height = this.paperRectangle.Height + 40;

            // mainCanvas matches the paper size, which is what the inside-canvas test in
            // OnPreviewMouseLeftButtonUp measures against.
            this.mainCanvas.Width = this.paperRectangle.Width;
            this.mainCanvas.Height = this.paperRectangle.Height;

            this.overlayCanvas.Width = this.paperRectangle.Width;
            this.overlayCanvas.Height = this.paperRectangle.Height;
        }


        private void CreateRubberBand()
        {
            _rubberBandLine = new Line();
            _rubberBandLine.Stroke = Brushes.Black;
            // A dash array of 2, 2 draws two units of stroke then two units of gap, scaled by the
            // stroke thickness.
            DoubleCollection dashArray = new DoubleCollection();
            dashArray.Add(2);
            dashArray.Add(2);
            _rubberBandLine.StrokeDashArray = dashArray;
            _rubberBandLine.StrokeThickness = 1;
            _rubberBandLine.Visibility = Visibility.Hidden;
            // The line is excluded from hit testing so it never steals clicks from the graphics
            // under it.
            _rubberBandLine.IsHitTestVisible = false;
            this.overlayCanvas.Children.Add(_rubberBandLine);
        }


        private void ShowRubberBand(Point startPoint, Point endPoint)
        {
            _rubberBandLine.X1 = startPoint.X;
            _rubberBandLine.Y1 = startPoint.Y;
            _rubberBandLine.X2 = endPoint.X;
            _rubberBandLine.Y2 = endPoint.Y;
            _rubberBandLine.Visibility = Visibility.Visible;
        }


        private void HideRubberBand()
        {
            _rubberBandLine.Visibility = Visibility.Hidden;
        }


        private void CreateSelectionBox()
        {
            _selectionBoxRectangle = new Rectangle();
            _selectionBoxRectangle.Stroke = Brushes.Black;
            DoubleCollection dashArray = new DoubleCollection();
            dashArray.Add(2);
            dashArray.Add(2);
            _selectionBoxRectangle.StrokeDashArray = dashArray;
            _selectionBoxRectangle.StrokeThickness = 1;
            _selectionBoxRectangle.Visibility = Visibility.Hidden;
            _selectionBoxRectangle.IsHitTestVisible = false;
            this.overlayCanvas.Children.Add(_selectionBoxRectangle);
        }


        private void ShowSelectionBox(Point startPoint, Point endPoint)
        {
            // Corners are normalised because the pointer may be on any side of the start point;
            // start (100, 50) and end (40, 80) give left 40, top 50, width 60, height 30.
            double left = Math.Min(startPoint.X, endPoint.X);
            double top = Math.Min(startPoint.Y, endPoint.Y);
            double right = Math.Max(startPoint.X, endPoint.X);
            double bottom = Math.Max(startPoint.Y, endPoint.Y);

            _selectionBoxRectangle.Width = right - left;
            _selectionBoxRectangle.Height = bottom - top;
            _selectionBoxRectangle.SetValue(Canvas.LeftProperty, left);
            _selectionBoxRectangle.SetValue(Canvas.TopProperty, top);

            _selectionBoxRectangle.Visibility = Visibility.Visible;
        }


        private void HideSelectionBox()
        {
            _selectionBoxRectangle.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Each tick moves one axis by AutoScrollIncrement and clamps to the scrollable range; with
        /// None nothing happens.
        /// </summary>
        private void OnAutoScrollTimerTick(object sender, EventArgs eventArguments)
        {
            switch (_autoScrollDirection)
            {
                case BlockDiagramGraphic.ScrollDirection.Left:
                {
                        double horizontalOffset = this.scrollViewer.HorizontalOffset;
                        horizontalOffset -= AutoScrollIncrement;

                        // Example: an offset of 4 scrolled left becomes −6 and is clamped to 0.
                        if (horizontalOffset < 0)
                            horizontalOffset = 0;
                    
                        this.scrollViewer.ScrollToHorizontalOffset(horizontalOffset);

                        break;
                }

                case BlockDiagramGraphic.ScrollDirection.Up:
                {
                        double verticalOffset = this.scrollViewer.VerticalOffset;
                        verticalOffset -= AutoScrollIncrement;

                        if (verticalOffset < 0)
                            verticalOffset = 0;

                        this.scrollViewer.ScrollToVerticalOffset(verticalOffset);

                        break;
                }

                case BlockDiagramGraphic.ScrollDirection.Right:
                {
                        double horizontalOffset = this.scrollViewer.HorizontalOffset;
                        horizontalOffset += AutoScrollIncrement;

                        // Right and down clamp to ScrollableWidth or ScrollableHeight, the largest
                        // offsets that still keep content filling the viewport.
                        if (horizontalOffset > this.scrollViewer.ScrollableWidth)
                            horizontalOffset = this.scrollViewer.ScrollableWidth;
                    
                        this.scrollViewer.ScrollToHorizontalOffset(horizontalOffset);

                        break;
                }

                case BlockDiagramGraphic.ScrollDirection.Down:
                {
                        double verticalOffset = this.scrollViewer.VerticalOffset;
                        verticalOffset += AutoScrollIncrement;

                        if (verticalOffset > this.scrollViewer.ScrollableHeight)
                            verticalOffset = this.scrollViewer.ScrollableHeight;

                        this.scrollViewer.ScrollToVerticalOffset(verticalOffset);

                        break;
                }
            }
        }
    }
}
