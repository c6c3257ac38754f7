/*
 * Shows a round contact marker for one connection point of a switch block, centred vertically on
 * the point's relative position. For logic signals the fill turns on or off as the point's value
 * changes. For other signals it stays white. Numbered option inputs also show their number as
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;


namespace IxviVelStudio2.BlockDiagram.Views
{
    /// <summary>
    /// Interaction logic for SwitchContact.xaml
    /// </summary>
    public partial class SwitchContact : UserControl
    {
        public IConnectionPointView ConnectionPointView { get; }
        /// <summary>
        /// A value of -1 (the default) means no number. Only input contacts with a value of 0 or
        /// more show a label.
        /// </summary>
        public SwitchContact(IConnectionPointView connectionPointView, bool isInput, int value = -1)
        {
            ConnectionPointView = connectionPointView;

            InitializeComponent();

            this.ContactValue = value;

            if (connectionPointView.SignalType == SignalType.Logic)
            {
                BackCircle.Fill = (SolidColorBrush)FindResource("LogicOff");
                connectionPointView.ValueChanged += ConnectionPointView_ValueChanged;
            }
            else 
            {
                BackCircle.Fill = Brushes.White;
            }

            if (isInput && value >=0)
            {
                ContactTextBlock.Text = value.ToString();
            }
            else
            {
                ContactTextBlock.Text = string.Empty;
            }


            double contactCanvasOffset = 0.0;
            // Right-side contacts are shifted left by their own width so they lie inside the
            // block's edge. For example, X=100 with width 10 gives Left=90. Top is offset by half
            // the height, so Y=30 with height 10 gives Top=25.
            if (connectionPointView.Side == IConnectionPointView.BlockSide.Right)
            {
                contactCanvasOffset = ContactCanvas.Width;
            }

            SetValue(Canvas.LeftProperty, connectionPointView.RelativePosition.X - contactCanvasOffset);
            SetValue(Canvas.TopProperty, connectionPointView.RelativePosition.Y - (0.5 * ContactCanvas.Height));
        }

        private void ConnectionPointView_ValueChanged(object sender, ConnectorValueChangedEventArgs e)
        {
            // The value event is applied on the UI thread, and only logic contacts change colour.
            Dispatcher.Invoke(() => 
                              {
                                  if (ConnectionPointView.SignalType== SignalType.Logic)
                                  { 
                                        BackCircle.Fill = e.NewValue.AsBool ?
                                            (SolidColorBrush)FindResource("LogicOn") : 
                                            (SolidColorBrush)FindResource("LogicOff"); 
                                  }
                              });
        }


        /// <summary>
        /// SwitchBlockGraphic compares this with the selector value to choose where to draw the
        /// switch line.
        /// </summary>
        public int ContactValue { get; }
    }
}
