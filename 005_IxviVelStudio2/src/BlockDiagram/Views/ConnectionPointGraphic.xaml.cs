/*
 * A WPF user control that draws one connection point of a block diagram and places itself on the
 * parent canvas at the position its IConnectionPointView reports. The constructor binds the
 * control to that view, reports the control's width to it and builds the graphic once. A
 * functional point also subscribes to right-button and release events and to the view's state
 * events, and each of those events rebuilds all or part of the graphic. A non-functional point
 * only forwards left presses. Every mouse handler steps aside while a simulation runs.
 */
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxviVelStudio2.BlockDiagram.Views
{
    public partial class ConnectionPointGraphic : UserControl
    {
        public
        ConnectionPointGraphic(
            IConnectionPointView connectionPointView,
            bool isFunctional)
        {
            // View must be set before ConfigureGraphic, because every step there reads the point's
            // state from it.
            View = connectionPointView;

            InitializeComponent();

            // Width is read after InitializeComponent so that the value set in the markup has
            // already been applied.
            connectionPointView.NotifyConnectionPointLength(Width);

            ConfigureGraphic();

            if (isFunctional is true)
            {
                mainCanvas.Cursor = Cursors.Cross;

                mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                mainCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
                // Marking these preview events handled also stops the paired bubbling right-button
                // events from reaching ordinary handlers.
                mainCanvas.PreviewMouseRightButtonDown += OnMouseRightButtonDown;
                mainCanvas.PreviewMouseRightButtonUp += OnMouseRightButtonUp;

                connectionPointView.ArrowDirectionChanged +=
                    OnArrowDirectionChanged;

                connectionPointView.ConnectionStateChanged +=
                    OnConnectionStateChanged;

                connectionPointView.UnconnectedStateChanged +=
                    OnUnconnectedStateChanged;

                connectionPointView.HighlightStateChanged +=
                    OnHighlightStateChanged;

                connectionPointView.ErrorStateChanged +=
                    OnErrorStateChanged;
            }
            else
            {
                mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }
        }

        public IConnectionPointView View
        {
            get;
        }

        /// <summary>
        /// The getter checks only the left label. It matches the right label as long as visibility
        /// changes only through this setter. Hidden keeps the labels' layout space.
        /// </summary>
        public bool HideLabel
        {
            get
            {
                return
                    leftlabelTextBlock.Visibility ==
                    Visibility.Hidden;
            }

            set
            {
                leftlabelTextBlock.Visibility =
                    value
                    ? Visibility.Hidden
                    : Visibility.Visible;

                rightlabelTextBlock.Visibility =
                    value
                    ? Visibility.Hidden
                    : Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides every marker first and then reveals at most one, so a state change never leaves
        /// the previous arrow visible. A left-side point is shifted left by the canvas width, and
        /// every point is centred vertically. For example, with RelativePosition (0, 40) and a
        /// 20×10 canvas on the left side, Left becomes -20 and Top becomes 35.
        /// </summary>
        private void
        ConfigureGraphic()
        {
            HideAllArrowCanvases();
            UpdateCanvasVisibilityBasedOnConnectionState();

            double connectionPointOffset = 0;

            if (View.Side == IConnectionPointView.BlockSide.Left)
            {
                connectionPointOffset = mainCanvas.Width;
            }

            SetValue(
                Canvas.LeftProperty,
                View.RelativePosition.X - connectionPointOffset);

            SetValue(
                Canvas.TopProperty,
                View.RelativePosition.Y
                - (0.5 * mainCanvas.Height));

            DisplayAppropriateLabel();

            UpdateErrorAndHighlightRectangles();
        }

        /// <summary>
        /// Returns early for a connected point, so all eight canvases stay collapsed from
        /// HideAllArrowCanvases. Otherwise two flags pick one of four canvases in each branch: data
        /// or logic, and right-hand or left-hand.
        /// </summary>
        private void UpdateCanvasVisibilityBasedOnConnectionState()
        {
            if(View.IsConnected)
            {
                return;
            }

            // Only a Right drawing direction selects the right-hand canvases; any other direction
            // selects the left-hand ones.
            bool isOutputPort =
                View.DrawingDirection
                ==
                IConnectionPointView.ArrowDirection.Right;

            bool isDataPort =
                View.SignalType
                ==
                SignalType.Data;

            IConnectionPointView? model = View as IConnectionPointView;

            // The disconnected marker needs both flags. A point that is marked unconnected but
            // cannot be marked still shows the normal arrow.
            bool isUserDisconnected =
                model is not null &&
                model.CanMarkIntentionallyUnconnected &&
                model.IsIntentionallyUnconnected;

            if (isUserDisconnected)
            {
                if (isDataPort)
                {
                    if (isOutputPort)
                    {
                        rightDataDisconnectedCanvas.Visibility =
                            Visibility.Visible;
                    }
                    else
                    {
                        leftDataDisconnectedCanvas.Visibility =
                            Visibility.Visible;
                    }
                }
                else
                {
                    if (isOutputPort)
                    {
                        rightLogicDisconnectedCanvas.Visibility =
                            Visibility.Visible;
                    }
                    else
                    {
                        leftLogicDisconnectedCanvas.Visibility =
                            Visibility.Visible;
                    }
                }
            }
            else
            {
                // Show the normal arrows
                if (isDataPort)
                {
                    if (isOutputPort)
                    {
                        rightDataArrowCanvas.Visibility =
                            Visibility.Visible;
                    }
                    else
                    {
                        leftDataArrowCanvas.Visibility =
                            Visibility.Visible;
                    }
                }
                else
                {
                    if (isOutputPort)
                    {
                        rightLogicArrowCanvas.Visibility =
                            Visibility.Visible;
                    }
                    else
                    {
                        leftLogicArrowCanvas.Visibility =
                            Visibility.Visible;
                    }
                }
            }
        }


        /// <summary>
        /// A left-side point shows its name in the right text block, and any other side uses the
        /// left one. The unused block is cleared so that a name from an earlier side does not stay
        /// visible. A null or empty name clears both blocks.
        /// </summary>
        private void
        DisplayAppropriateLabel()
        {
            if (string.IsNullOrEmpty(View.Name))
            {
                leftlabelTextBlock.Text = "";
                rightlabelTextBlock.Text = "";
            }
            else
            {
                if (View.Side == IConnectionPointView.BlockSide.Left)
                {
                    leftlabelTextBlock.Text = "";
                    rightlabelTextBlock.Text = View.Name;
                }
                else
                {
                    leftlabelTextBlock.Text = View.Name;
                    rightlabelTextBlock.Text = "";
                }
            }
        }

        /// <summary>
        /// Collapsed removes the canvases from layout, unlike the Hidden value used for the labels
        /// and rectangles.
        /// </summary>
        private void
        HideAllArrowCanvases()
        {
            leftDataArrowCanvas.Visibility =
                Visibility.Collapsed;

            rightDataArrowCanvas.Visibility =
                Visibility.Collapsed;

            leftLogicArrowCanvas.Visibility =
                Visibility.Collapsed;

            rightLogicArrowCanvas.Visibility =
                Visibility.Collapsed;

            leftDataDisconnectedCanvas.Visibility =
                Visibility.Collapsed;

            rightDataDisconnectedCanvas.Visibility =
                Visibility.Collapsed;

            leftLogicDisconnectedCanvas.Visibility =
                Visibility.Collapsed;

            rightLogicDisconnectedCanvas.Visibility =
                Visibility.Collapsed;
        }

        private void OnHighlightStateChanged(
            object? sender,
            EventArgs eventArguments)
        {
            UpdateErrorAndHighlightRectangles();
        }

        private void OnErrorStateChanged(
            object? sender,
            ErrorStateChangedEventArgs eventArguments)
        {
            UpdateErrorAndHighlightRectangles();
        }

        /// <summary>
        /// Highlight takes precedence. While the point is highlighted, the error rectangle stays
        /// hidden even if IsShowingError is true.
        /// </summary>
        private void
        UpdateErrorAndHighlightRectangles()
        {
            if (View.IsHighlighted is true)
            {
                highlightRectangle.Visibility =
                    Visibility.Visible;

                errorRectangle.Visibility =
                    Visibility.Hidden;
            }
            else
            {
                highlightRectangle.Visibility =
                    Visibility.Hidden;

                errorRectangle.Visibility =
                    View.IsShowingError
                    ? Visibility.Visible
                    : Visibility.Hidden;
            }
        }

        /// <summary>
        /// A connection change can add or remove the arrow, so the whole graphic, including its
        /// position, is rebuilt.
        /// </summary>
        private void OnConnectionStateChanged(
            object? sender,
            EventArgs eventArguments)
        {
            ConfigureGraphic();
        }

        private void OnUnconnectedStateChanged(
            object? sender,
            EventArgs eventArguments)
        {
            ConfigureGraphic();
        }

        /// <summary>
        /// The drawing direction decides whether right-hand or left-hand canvases are used, so the
        /// full configuration is rerun.
        /// </summary>
        private void OnArrowDirectionChanged(
            object? sender,
            EventArgs eventArguments)
        {
            ConfigureGraphic();
        }

        /// <summary>
        /// Toggles the unconnected mark only when the view allows it. The view's
        /// UnconnectedStateChanged event then leads to a redraw through OnUnconnectedStateChanged.
        /// </summary>
        private void OnMouseRightButtonDown(
            object sender,
            MouseButtonEventArgs eventArguments)
        {
            if (View.IsSimulationRunning is true)
            {
                return;
            }

            // The event is marked handled even when no toggle happens. While a simulation runs, it
            // is left unhandled and keeps routing.
            if (View is IConnectionPointView viewModel &&
                viewModel.CanMarkIntentionallyUnconnected)
            {
                viewModel.IsIntentionallyUnconnected =
                    !viewModel.IsIntentionallyUnconnected;
            }

            eventArguments.Handled = true;
        }



        /// <summary>
        /// Swallows the release that pairs with a handled press, but only outside a simulation,
        /// matching the press handler.
        /// </summary>
        private void OnMouseRightButtonUp(
            object sender,
            MouseButtonEventArgs eventArguments)
        {
            if (View.IsSimulationRunning is true)
            {
                return;
            }

            eventArguments.Handled = true;
        }

        /// <summary>
        /// Used by both functional and non-functional points. The view decides what a press starts.
        /// </summary>
        private void
        OnMouseLeftButtonDown(
            object sender,
            MouseButtonEventArgs eventArguments)
        {
            if (View.IsSimulationRunning is true)
            {
                return;
            }

            View.NotifyLeftMouseButtonPressed();

            eventArguments.Handled = true;
        }

        /// <summary>
        /// Registered only on functional points, so a non-functional point reports presses but
        /// never releases.
        /// </summary>
        private void OnMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs eventArguments)
        {
            if (View.IsSimulationRunning is true)
            {
                return;
            }

            View.NotifyLeftMouseButtonReleased();

            eventArguments.Handled = true;
        }
    }
}
