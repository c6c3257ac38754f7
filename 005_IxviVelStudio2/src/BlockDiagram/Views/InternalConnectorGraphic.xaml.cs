/*
 * Draws an internal connector of a block diagram as a WPF control placed on the parent canvas at
 * the connector view's position. The control shows the connector's name, one connection point
 * graphic with its label hidden, and a selection rectangle. A functional graphic adds a hand
 * cursor, a one-item context menu, press and release handlers, and subscriptions that follow the
 * view's selection, position and name. A display-only graphic handles only left presses and drops
 * its main canvas margin. Presses are ignored during a simulation; otherwise a double click goes
 * to the name dialog, and any other press is reported to the view relative to the connector
 * canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Views;
using IxviVelStudio2.Extensions;

using TextChangedEventArgs = BelsaBex.Ots.BlockDiagram.Events.TextChangedEventArgs;


namespace IxviVelStudio2.BlockDiagram.Views
{
    /// <summary>
    /// Interaction logic for InternalConnectorGraphic.xaml
    /// </summary>
    public partial class InternalConnectorGraphic : UserControl
    {
        /// <summary>
        /// Opacity of the selection rectangle while selected; 0 hides it without removing it from
        /// the layout.
        /// </summary>
        private const double SelectionOpacity = 0.2;

        private readonly IInternalConnectorView connectorView;
        private readonly bool isFunctional;


        /// <summary>
        /// Original Constructor.
        /// </summary>
        /// <param name="connectorView"></param>
        /// <param name="isFunctional"></param>
        public InternalConnectorGraphic(IInternalConnectorView connectorView, bool isFunctional)
        {
            // Extract parameters.
            this.connectorView = connectorView;
            this.isFunctional = isFunctional;
            
            InitializeComponent();

            titleTextBlock.Text = connectorView.Name;

            // Built once here: this control handles no configuration change, so the connection
            // point graphic is never rebuilt.
            ConnectionPointGraphic connectionPointGraphic = new ConnectionPointGraphic(connectorView.ConnectionPoint, isFunctional);
            connectionPointGraphic.HideLabel = true;
            connectorCanvas.Children.Add(connectionPointGraphic);

            SetValue(Canvas.LeftProperty, connectorView.Position.X);
            SetValue(Canvas.TopProperty, connectorView.Position.Y);

            if (isFunctional)
            {
                connectorCanvas.Cursor = Cursors.Hand;

                // The initial selection state is applied only in functional mode; a display-only
                // graphic keeps the opacity set in XAML.
                selectionRectangle.Opacity = connectorView.IsSelected ? SelectionOpacity : 0;

                CreateContextMenu();

                connectorCanvas.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
                connectorCanvas.MouseLeftButtonUp += this.OnMouseLeftButtonUp;

                connectorView.SelectionStateChanged += this.OnSelectionStateChanged;
                connectorView.Moved += this.OnMoved;
                connectorView.NameChanged += this.OnNameChanged;
            }
            else
            {
                connectorCanvas.MouseLeftButtonDown += this.OnMouseLeftButtonDown;

                // A default Thickness is zero on every side.
                mainCanvas.Margin = new Thickness();
            }
        }


        private void CreateContextMenu()
        {
            connectorCanvas.ContextMenu = new ContextMenu();
            // Stops the menu from opening while a simulation runs.
            connectorCanvas.ContextMenuOpening += OnContextMenuOpening;

            MenuItem menuItem;

            menuItem = new MenuItem();
            menuItem.Header = "Change name";
            menuItem.Click += OnChangeNameMenuItemClick;

            connectorCanvas.ContextMenu.Items.Add(menuItem);
        }


        /// <summary>
        /// We don't allow to open the menu while in simulation mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            if (connectorView.IsSimulationRunning)
            {
                // Marking ContextMenuOpening as handled stops the menu from opening.
                eventArguments.Handled = true;
            }
        }


        private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenChangeNameDialog();
        }


        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // Do not take into account clicks while a simulation is running.
            if (connectorView.IsSimulationRunning)
            {
                return;
            }

            // Check for double-click.
            if (eventArguments.ClickCount == 2)
            {
                OpenChangeNameDialog();
                connectorView.NotifyMouseDoubleClick();
                return;
            }

            // Otherwise.
            Point position = eventArguments.GetPosition(connectorCanvas);
            // The position is relative to connectorCanvas, not to the whole diagram.
            connectorView.NotifyLeftMouseButtonPressed(position.GetPosition());
        }


        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            // Do not take into account clicks while a simulation is running.
            if (connectorView.IsSimulationRunning)
            {
                return;
            }

            Point position = eventArguments.GetPosition(connectorCanvas);
            connectorView.NotifyLeftMouseButtonReleased(position.GetPosition());
        }


        /// <summary>
        /// Moves the graphic to the connector's new position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMoved(object sender, EventArgs e)
        {
            // The Moved event carries no point, so the new position is read from the view.
            SetValue(Canvas.LeftProperty, connectorView.Position.X);
            SetValue(Canvas.TopProperty, connectorView.Position.Y);
        }


        private void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            selectionRectangle.Opacity = e.IsSelected ? SelectionOpacity : 0;
        }


        private void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            // The title follows the name text carried by the event.
            titleTextBlock.Text = e.NewText;
        }


        private void OpenChangeNameDialog()
        {

        }
    }
}
