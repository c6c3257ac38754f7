/*
 * Draws an LED block in the block diagram and keeps it in step with its IBlockView. The
 * constructor lays out the canvases and connection graphics first, then wires events only in
 * functional mode. In that mode a value arriving on the single input is copied to the output and
 * shown as the LED on or off state, and mouse input is passed back to the view. Configuration
 * changes rebuild all geometry. Selection, move, sequence and simulation events update only the
 * matching visual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.UserControls;

namespace IxviVelStudio2.BlockDiagram.Views
{
    /// <summary>
    /// Interaction logic for LedBlock.xaml
    /// </summary>
    public partial class LedBlock
    {
        public LedBlock(IBlockView blockView, bool isFunctional)
        {
            this.blockView = blockView;
            this.isFunctional = isFunctional;
            InitializeComponent();

            DefineBlockGeometry();
            DefineConnectionGeometry();

            Width = this.blockView.Width;
            Height = this.blockView.Height;

            SetValue(Canvas.LeftProperty, blockView.Position.X);
            SetValue(Canvas.TopProperty, blockView.Position.Y);

            // Only a functional block reacts to the view's events and drives the LED; otherwise it
            // only reports clicks. DefineBlockGeometry has already set the negative margin, so the
            // zero margin set in the else branch stays, since OnConfigurationChanged is never
            // subscribed there.
            if (isFunctional)
            {
                blockCanvas.Cursor = Cursors.Hand;

                blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;

                sequenceCircle.MouseLeftButtonDown += OnSequenceMouseLeftButtonDown;

                blockView.SelectionStateChanged += OnSelectionStateChanged;
                blockView.Moved += OnMoved;
                blockView.ConfigurationChanged += OnConfigurationChanged;
                blockView.SequenceNumberChanged += OnSequenceNumberChanged;
                blockView.SimulationStateChanged += BlockViewOnSimulationStateChanged;

                IConnectionPointView inputView = blockView.ConnectionPoints.FirstOrDefault(p => p.SignalDirection == SignalDirection.In);
                inputView.ValueChanged += InputOnValueChanged;

                // Kept so InputOnValueChanged can forward each input value; it stays null when the
                // block has no output point.
                _output = blockView.ConnectionPoints.FirstOrDefault(p => p.SignalDirection == SignalDirection.Out);
            }
            else
            {
                mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                mainCanvas.Margin = new Thickness();
            }
        }

        /// <summary>
        /// While a simulation runs, hides the sequence badge and the unconnected points that may be
        /// marked as intentionally unconnected; both come back when it stops, the badge only when the
        /// block has a sequence number.
        /// </summary>
        private void BlockViewOnSimulationStateChanged(object sender, SimulationStateChangedEventArgs e)
        {
            var visibility = e.IsRunning ? Visibility.Hidden : Visibility.Visible;

            var connections = connectionPointGraphics
                .Where(connection => connection.View.CanMarkIntentionallyUnconnected)
                .Where(connection => !connection.View.IsConnected)
                .ToList();

            connections.ForEach(connection => connection.Visibility = visibility);
            
            sequenceCanvas.Visibility = blockView.HasSequenceNumber ? visibility : Visibility.Hidden;
        }

        private void InputOnValueChanged(object sender, ConnectorValueChangedEventArgs e)
        {
            // _output is null in non-functional mode or when no output point exists, so the value
            // is then only shown and not passed on.
            if (_output is not null)
            {
                _output.ConnectionPoint.Value = e.NewValue;
            }
            
            // Invoke runs the state change on the LED's dispatcher thread and waits for it to
            // finish, so the update works whichever thread raised ValueChanged; the output value
            // has already been set by then.
            LedControl.Dispatcher.Invoke(() =>
            {
                LedControl.State = e.NewValue.AsBool ? Led.States.On : Led.States.Off;
            });
        }

        private const double SelectionOpacity = 0.2;
        private const double FoundRectangleMargin = 5.0;
        /// <summary>
        /// Width of the strip reserved for connection points on each side of the block body; used
        /// both in layout and to convert mouse positions.
        /// </summary>
        private const double ConnectionLength = 16.0;

        private readonly IBlockView blockView;
        private readonly bool isFunctional;
        /// <summary>
        /// Tracks the graphics added to blockCanvas so they can be removed on rebuild and found
        /// again when simulation toggles their visibility.
        /// </summary>
        private readonly List<ConnectionPointGraphic> connectionPointGraphics = new();

        private IConnectionPointView _output;

        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            DefineBlockGeometry();
            DefineConnectionGeometry();
        }

        private void DefineBlockGeometry()
        {
            // The main canvas is wider than the block by one connection strip on each side, and
            // the negative margins pull it back so the block still takes Width in its parent.
            // Example: Width 40 gives a 72-wide canvas with margins of -16, and the block body
            // then starts at x = 16.
            mainCanvas.Width = blockView.Width + (ConnectionLength * 2.0);
            mainCanvas.Height = blockView.Height;
            mainCanvas.Margin = new Thickness(-ConnectionLength, 0, -ConnectionLength, 0);

            selectionRectangle.Width = mainCanvas.Width;
            selectionRectangle.Height = mainCanvas.Height;
            selectionRectangle.Opacity = (blockView.IsSelected ? SelectionOpacity : 0.0);

            blockCanvas.Width = blockView.Width;
            blockCanvas.Height = blockView.Height;
            LedControl.Width = blockView.Width;
            LedControl.Height = blockView.Height;
            blockCanvas.SetValue(Canvas.LeftProperty, ConnectionLength);
            blockCanvas.SetValue(Canvas.TopProperty, 0.0);

            // The found frame surrounds the body by 5 on every side. For a 40 by 30 block it is 50
            // by 40 and sits at (11, -5) in mainCanvas.
            foundRectangle.Width = blockView.Width + FoundRectangleMargin * 2;
            foundRectangle.Height = blockView.Height + FoundRectangleMargin * 2;
            foundRectangle.SetValue(Canvas.LeftProperty, ConnectionLength - FoundRectangleMargin);
            foundRectangle.SetValue(Canvas.TopProperty, -FoundRectangleMargin);
            foundRectangle.Visibility = (blockView.ShowFound ? Visibility.Visible : Visibility.Hidden);

            // The sequence badge is set at offset (Width, Height), the body's lower-right corner,
            // and shows only for functional blocks that have a number.
            if (blockView.HasSequenceNumber && isFunctional)
            {
                sequenceCanvas.SetValue(Canvas.TopProperty, blockView.Height);
                sequenceCanvas.SetValue(Canvas.LeftProperty, blockView.Width);
                sequenceTextBlock.Text = blockView.SequenceNumber.ToString();
            }
            else
            {
                sequenceCanvas.Visibility = Visibility.Hidden;
            }
        }

        private void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            selectionRectangle.Opacity = (e.IsSelected ? SelectionOpacity : 0.0);
        }

        private void OnMoved(object sender, PointEventArgs e)
        {
            SetValue(Canvas.LeftProperty, e.Position.X);
            SetValue(Canvas.TopProperty, e.Position.Y);
        }
        
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // While a simulation runs, clicks neither open dialogs nor reach the view.
            if (blockView.IsSimulationRunning)
            {
                return;
            }

            // A double click on an access reference is reported to the view. On any other
            // functional block it opens the modal properties window. Single clicks, and every
            // click in non-functional mode, are reported as presses.
            if (isFunctional && (eventArguments.ClickCount == 2))
            {
                if (blockView.Type == BlockType.AccessReference)
                {
                    blockView.NotifyMouseDoubleClick();
                }
                else
                {
                    OpenPropertyDialog();
                }
            }
            else
            {
                Point position = eventArguments.GetPosition(mainCanvas);

                // Subtracting the strip width turns mainCanvas coordinates into body coordinates,
                // matching the body's left offset of 16. Example: a click at x = 20 is sent as x =
                // 4.
                position.X -= ConnectionLength;
                
                blockView.NotifyLeftMouseButtonPressed(position.GetPosition());
            }
        }

        private void OpenPropertyDialog()
        {
            Window window = new BlockPropertiesEditorWindow(blockView)
                            {
                                Owner = Application.Current.MainWindow
                            };

            // ShowDialog blocks until the window closes, and the Owner setting ties the window to
            // the application's main window.
            window.ShowDialog();
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                return;
            }

            Point position = eventArguments.GetPosition(mainCanvas);

            position.X -= ConnectionLength;
            
            blockView.NotifyLeftMouseButtonReleased(position.GetPosition());
        }

        private void DefineConnectionGeometry()
        {
            // The old graphics are removed before new ones are built, so repeated configuration
            // changes never stack duplicates on the canvas.
            foreach (ConnectionPointGraphic connectionPointGraphic in connectionPointGraphics)
            {
                blockCanvas.Children.Remove(connectionPointGraphic);
            }
            
            connectionPointGraphics.Clear();

            foreach (IConnectionPointView view in blockView.ConnectionPoints)
            {
                // One graphic is created per connection point, each with its label hidden.
                ConnectionPointGraphic connectionPointGraphic = new(view, isFunctional)
                                                                {
                                                                    HideLabel = true
                                                                };

                blockCanvas.Children.Add(connectionPointGraphic);

                connectionPointGraphics.Add(connectionPointGraphic);
            }
        }
        
        private void OnSequenceMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                return;
            }
            
            // A double click on the sequence badge is marked handled, so it stops bubbling to
            // ancestor elements; single clicks pass on.
            if (eventArguments.ClickCount == 2)
            {
                eventArguments.Handled = true;
            }
        }

        private void OnSequenceNumberChanged(object sender, NewSequenceNumberEventArgs e)
        {
            sequenceTextBlock.Text = e.SequenceNumber.ToString();
        }
    }
}
