using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BelsaBex.Ots.CustomLayout;
using IxviVelStudio2.CustomLayout;
using IxviVelStudio2.ViewModels;
using CustomLayoutViewModel = IxviVelStudio2.ViewModels.CustomLayoutViewModel;
using Size = System.Windows.Size;

namespace IxviVelStudio2.Views;

public partial class CustomLayout : UserControl, ICustomLayout
{
    #region Attributes

    /// <summary>
    /// Gap in device-independent units around the paper on every side; the background canvas is
    /// sized to the layout plus twice this value.
    /// </summary>
    public const double PaperMargin = 20;

    private readonly DispatcherTimer _autoScrollTimer;
    private const double AutoScrollIncrement = 10;
    /// <summary>
    /// Seconds between auto-scroll ticks, so 0.025 gives about 40 ticks per second, each moving the
    /// view by AutoScrollIncrement.
    /// </summary>
    private const double AutoScrollInterval = 0.025;

    /// <summary>
    /// A right-button drag must travel more than this many units on either axis before panning
    /// starts, so a plain right click does not shift the view.
    /// </summary>
    private const double MoveThreshold = 3.0;

    // Class to manage the scale factor
    private readonly IZoomHandler zoomer;

    // Moving Canvas feature
    private FrameworkElement _currentlyMovingElement;
    private Point? _positionOnMovingElement;
    private bool _isMovingElement;
    private Point _movingCanvasGrabPosition;
    private double _movingCanvasInitialScrollX;
    private double _movingCanvasInitialScrollY;
    private bool _isMovingCanvas;
    private bool _movingCanvasInitiated;
    private ScrollDirection _autoScrollDirection = ScrollDirection.None;
    #endregion

    #region Constructor

    /// <summary>
    /// The zoom handler is created before InitializeComponent, so it exists by the time the Loaded
    /// handler passes it to the view model.
    /// </summary>
    public CustomLayout()
    {
        zoomer = new ZoomHandler(this);

        Loaded += this.CustomLayout_Loaded;

        this.InitializeComponent();

        this.backgroundCanvas.MouseRightButtonDown += this.BackgroundCanvas_MouseRightButtonDown;
        this.backgroundCanvas.MouseRightButtonUp += this.BackgroundCanvas_MouseRightButtonUp;
        this.backgroundCanvas.MouseMove += this.BackgroundCanvas_OnMouseMove;
        this.backgroundCanvas.MouseWheel += this.BackgroundCanvas_MouseWheel;
        this.LayoutCanvas.MouseLeftButtonUp += this.LayoutCanvas_MouseLeftButtonUp;
        this.LayoutCanvas.MouseLeftButtonDown += this.LayoutCanvas_MouseLeftButtonDown;
        this.LayoutCanvas.MouseMove += this.LayoutCanvas_MouseMove;
        this.LayoutCanvas.SizeChanged += this.LayoutCanvas_SizeChanged;

        // The timer is only started while a left-button drag is outside the scroll viewer, and
        // stopped once the mouse comes back inside or the left button is released.
        _autoScrollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(AutoScrollInterval) };
        _autoScrollTimer.Tick += OnAutoScrollTimerTick;
    }

    #endregion

    #region Properties

    public double CanvasHeight => this.LayoutCanvas.Height;
    public double CanvasWidth => this.LayoutCanvas.Width;
    public double HeightOffset => ToolBar.ActualHeight;

    public Transform BackgroundTransform
    {
        get => backgroundCanvas.LayoutTransform;
        set => backgroundCanvas.LayoutTransform = value;
    }

    #endregion

    #region Event Handlers

    private void LayoutCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Adjust paper size and positions

        paperRectangle.Width = LayoutCanvas.Width;
        paperRectangle.Height = LayoutCanvas.Height;

        // The background is the paper plus a margin on both sides; for an 800 by 600 layout it
        // becomes 840 by 640.
        this.backgroundCanvas.Width = this.paperRectangle.Width + PaperMargin*2;
        this.backgroundCanvas.Height = this.paperRectangle.Height + PaperMargin*2;

        paperRectangle.SetValue(Canvas.LeftProperty, PaperMargin);
        paperRectangle.SetValue(Canvas.TopProperty, PaperMargin);
    }

    private void CustomLayout_Loaded(object sender, RoutedEventArgs e)
    {
        // Once the user control has been drawn, finish initialization by passing in the canvas
        // so that it can draw the widgets that are in the layout
        if (this.DataContext is CustomLayoutViewModel model)
        {
            // Attach runs only when the DataContext is already a CustomLayoutViewModel at load
            // time; any other DataContext leaves the canvas unattached.
            model.Attach(this.LayoutCanvas, this.zoomer);
        }
    }

    private void LayoutCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        if (_isMovingElement && _currentlyMovingElement != null && _positionOnMovingElement!=null)
        {
            // The stored grab offset is subtracted so the element keeps the same point under the
            // cursor instead of jumping its top-left corner to the mouse.
            var mousePosition = e.GetPosition(LayoutCanvas); // Get the current mouse position relative to the canvas
        
            // Calculate the new top and left position by subtracting the click position within the element
            Canvas.SetTop(_currentlyMovingElement, mousePosition.Y - _positionOnMovingElement.Value.Y);
            Canvas.SetLeft(_currentlyMovingElement, mousePosition.X - _positionOnMovingElement.Value.X);
        }

        var position = e.GetPosition(sender as Canvas);
        this.MouseTextBox.Text = $"Mouse X = {position.X:F2}, Y = {position.Y:F2}";
    }

    private void LayoutCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var source = e.Source as FrameworkElement;
        if (source == null)
            return;

        // Only items that implement ILayoutViewControl and allow moving can be dragged; clicks on
        // anything else leave the drag state untouched.
        if (source is not ILayoutViewControl item)
            return;
        
        if (item.CanBeMoved == false)
            return;

        _currentlyMovingElement = source;
        _isMovingElement = true;
        _positionOnMovingElement = e.GetPosition(_currentlyMovingElement);
    }

    private void LayoutCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_currentlyMovingElement is ILayoutViewControl item)
        {
            // Coordinates marked as Lua are left unchanged, so a drop writes back only the fixed
            // axes, truncated to whole units.
            if (item.Item.Position.IsXLua == false)
            {
                item.Item.Position.X =
                    ((int)Canvas.GetLeft(_currentlyMovingElement)).ToString();
            }

            if (item.Item.Position.IsYLua == false)
            {
                item.Item.Position.Y =
                    ((int)Canvas.GetTop(_currentlyMovingElement)).ToString();
            }
        }

        // Drag state is cleared on every left release, even when nothing was being moved.
        _currentlyMovingElement = null;
        _isMovingElement = false;
        _positionOnMovingElement = null;
    }

    private void BackgroundCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Zoom works only with Control as the sole modifier; without it the wheel event falls
        // through to the ScrollViewer's normal scrolling.
        if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Control ||
            this.DataContext is not CustomLayoutViewModel)
            return;

        var mousePosition = e.GetPosition(backgroundCanvas);
        var (scrollValueX, scrollValueY) = HandleMouseWheel(e.Delta, mousePosition.X, mousePosition.Y);

        // Adjust the scroll offsets relative to the ScrollViewer
        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - scrollValueX);
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollValueY);

        // Marked handled so the ScrollViewer does not also scroll by the wheel delta after
        // zooming.
        e.Handled = true;
    }

    /// <summary>
    /// Returns the scroll correction that keeps the point under the cursor fixed while zooming.
    /// Example: old factor 1, new factor 1.25, mouse X 100 gives new X 125 and a correction of -25,
    /// so the horizontal offset grows by 25.
    /// </summary>
    private Tuple<double, double> HandleMouseWheel(int delta, double mouseX, double mouseY)
    {
        // The factor is read before zooming because the correction depends on the ratio of new to
        // old.
        var oldZoomFactor = zoomer.ZoomFactor;

        if (delta > 0)
        {
            zoomer.ZoomIn();
        }
        else
        {
            zoomer.ZoomOut();
        }

        // Calculate new mouse position in the scaled coordinate system
        var newMouseX = mouseX * zoomer.ZoomFactor / oldZoomFactor;
        var newMouseY = mouseY * zoomer.ZoomFactor / oldZoomFactor;

        // Calculate the scroll adjustment
        double scrollValueX = oldZoomFactor * (mouseX - newMouseX);
        double scrollValueY = oldZoomFactor * (mouseY - newMouseY);

        return Tuple.Create(scrollValueX, scrollValueY);
    }

    private void OnAutoScrollTimerTick(object sender, EventArgs eventArguments)
    {
        // The button may be released outside the scroll viewer, where no move event arrives.
        if (Mouse.LeftButton != MouseButtonState.Pressed)
        {
            _autoScrollDirection = ScrollDirection.None;
            _autoScrollTimer.Stop();
            return;
        }

        switch (_autoScrollDirection)
        {
            case ScrollDirection.Left:
            {
                // Offsets are clamped between 0 and the scrollable extent, so the view stops at
                // the edges instead of running past them.
                var newOffset = Math.Max(0, scrollViewer.HorizontalOffset - AutoScrollIncrement);
                scrollViewer.ScrollToHorizontalOffset(newOffset);
                break;
            }

            case ScrollDirection.Up:
            {
                var newOffset = Math.Max(0, scrollViewer.VerticalOffset - AutoScrollIncrement);
                scrollViewer.ScrollToVerticalOffset(newOffset);
                break;
            }

            case ScrollDirection.Right:
            {
                var newOffset = Math.Min(scrollViewer.ScrollableWidth, scrollViewer.HorizontalOffset + AutoScrollIncrement);
                scrollViewer.ScrollToHorizontalOffset(newOffset);
                break;
            }

            case ScrollDirection.Down:
            {
                var newOffset = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + AutoScrollIncrement);
                scrollViewer.ScrollToVerticalOffset(newOffset);
                break;
            }
        }
    }

    /// <summary>
    /// The order of checks matters: a pending right-button grab is resolved first, an active pan
    /// takes priority over auto-scroll, and auto-scroll is only considered last.
    /// </summary>
    private void BackgroundCanvas_OnMouseMove(object sender, MouseEventArgs e)
    {
        var mousePosition = e.GetPosition(this.scrollViewer);

        // Scenario 1: Mouse just clicked; but hasn't make a move yet to qualify cavas moving operation
        if (_movingCanvasInitiated)
        {
            HandleCanvasMoveInitiation(mousePosition);
            return;
        }

        // Scenario 2: Canvas is in "moving state"
        if (_isMovingCanvas)
        {
            HandleCanvasMove(e, mousePosition);
            return;
        }

        // Scenario 3: Mouse left button is pressed and area is being selected by dragging the mouse
        if (e.LeftButton == MouseButtonState.Pressed && _isMovingCanvas == false)
        {
            // Mouse positions outside the scroll viewer only reach this point while the left
            // button is held, so this drives scrolling toward the edge during a drag.
            HandleCanvasScroll(mousePosition);
        }
    }

    private void HandleCanvasScroll(Point mousePosition)
    {
        SetAutoScrollDirection(mousePosition);

        if (_autoScrollDirection == ScrollDirection.None)
        {
            _autoScrollTimer.Stop();
            return;
        }

        _autoScrollTimer.Start();
    }

    private void HandleCanvasMoveInitiation(Point mousePosition)
    {
        // Once the cursor passes the threshold on either axis, the pending grab becomes a real
        // pan, and the next move event scrolls the view.
        if (Math.Abs(mousePosition.X - _movingCanvasGrabPosition.X) > MoveThreshold ||
            Math.Abs(mousePosition.Y - _movingCanvasGrabPosition.Y) > MoveThreshold)
        {
            _isMovingCanvas = true;
            _movingCanvasInitiated = false;
        }
    }

    private void HandleCanvasMove(MouseEventArgs eventArgs, Point mousePosition)
    {
        if (eventArgs.RightButton == MouseButtonState.Pressed)
        {
            // Panning is computed from the offsets stored at grab time, not step by step, so the
            // content follows the cursor with no drift; dragging right by 50 moves the offset 50
            // left.
            scrollViewer.ScrollToHorizontalOffset(_movingCanvasInitialScrollX + _movingCanvasGrabPosition.X - mousePosition.X);
            scrollViewer.ScrollToVerticalOffset(_movingCanvasInitialScrollY + _movingCanvasGrabPosition.Y - mousePosition.Y);
        }
        else
        {
            // If the right button was released outside a tracked release event, panning ends here
            // instead.
            _isMovingCanvas = false;
        }
    }

    /// <summary>
    /// Left and Up are checked before Right and Down, so at a corner the horizontal edge wins and
    /// only one axis scrolls at a time.
    /// </summary>
    private void SetAutoScrollDirection(Point mousePosition)
    {
        if (mousePosition.X < 0)
        {
            _autoScrollDirection = ScrollDirection.Left;
        }
        else if (mousePosition.Y < 0)
        {
            _autoScrollDirection = ScrollDirection.Up;
        }
        else if (mousePosition.X > scrollViewer.ActualWidth)
        {
            _autoScrollDirection = ScrollDirection.Right;
        }
        else if (mousePosition.Y > scrollViewer.ActualHeight)
        {
            _autoScrollDirection = ScrollDirection.Down;
        }
        else
        {
            _autoScrollDirection = ScrollDirection.None;
        }
    }

    private void BackgroundCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs eventArguments)
    {
        if (_isMovingCanvas)
        {
            // The release is consumed only after a real pan, so a right click without movement can
            // still raise its normal follow-up, such as a context menu.
            eventArguments.Handled = true;
        }

        _movingCanvasInitiated = false;
        _isMovingCanvas = false;

        // Let go of the mouse and revert its cursor
        Mouse.Capture(null);
        Mouse.OverrideCursor = null;
    }

    private void BackgroundCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
        _movingCanvasInitiated = true; // Moving canvas is initiated
        _isMovingCanvas = false; // Actual moving hasn't begun; need to move in some direction

        // Store where do we want to give the "Grab me" message to our user, perhaps they would like to move the canvas;
        // Also store where scroll bar is located, because we might want to start the "moving" from there
        _movingCanvasGrabPosition = eventArguments.GetPosition(scrollViewer);
        _movingCanvasInitialScrollX = scrollViewer.HorizontalOffset;
        _movingCanvasInitialScrollY = scrollViewer.VerticalOffset;

        // Lock all mouse events to this object "LayoutCanvas" before capturing a mouse; so that it is obvious to
        // us when we release it again
        Mouse.Capture(LayoutCanvas);
        Mouse.OverrideCursor = Cursors.SizeAll; // Display special indicator to user; so that he knows some special operation is in progress
    }
    #endregion

    //Cast to ICustomLayout so that the ViewModel can use IActualHeight and IActualWidth
    double ICustomLayout.ActualHeight => base.ActualHeight;
    double ICustomLayout.ActualWidth => base.ActualWidth;

    enum ScrollDirection
    {
        None,
        Left,
        Right,
        Up,
        Down
    }
}
