/*
 * Draws one input or output block of a block diagram as a WPF control placed on the parent canvas
 * at the block view's position, and keeps it in step with that view. The constructor builds the
 * outline, the value text and one connection point graphic from the view. Only for a functional
 * graphic does it also add a context menu, press and release handlers and subscriptions to the
 * view's change events. A configuration change rebuilds both the geometry and the connection
 * point, while moves, selection, error and description changes each update one element. Mouse
 * presses go back to the view as positions relative to the block canvas, except while a simulation
 * is running.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Logging;

using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Views;
using IxviVelStudio2.Extensions;

using TextChangedEventArgs = BelsaBex.Ots.BlockDiagram.Events.TextChangedEventArgs;


namespace IxviVelStudio2.BlockDiagram.Views
{
    /// <summary>
    /// Implement one specific type of a BlockGraphic, representing an input or output.
    /// </summary>
    public partial class InputOutputGraphic : UserControl
    {
        /// <summary>
        /// Passed to ToolTipService.SetShowDuration in the constructor, so the description tooltip
        /// stays up for this many milliseconds.
        /// </summary>
        private const int ToolTipDurationMs = 60000;    // 1 minute
        /// <summary>
        /// Opacity of the selection rectangle for a selected block; an unselected block gets 0, so
        /// the rectangle keeps its place in the layout but cannot be seen.
        /// </summary>
        private const double SelectionOpacity = 0.2;

        private readonly IBlockView blockView;
        private ConnectionPointGraphic? connectionPointGraphic;

        /// <summary>
        /// When false the graphic is display only: it gets no context menu and no view
        /// subscriptions, it handles only left presses, and its main canvas margin is cleared.
        /// </summary>
        private readonly bool isFunctional;

        /// <summary>
        /// Set by DefineBlockGeometry when the first property is a DecimalPropertyView; the
        /// constructor reads it after that call to decide which text blocks to blank.
        /// </summary>
        private bool isConstantBlock;


        /// <summary>
        /// Original Constructor.
        /// </summary>
        /// <param name="blockView"></param>
        /// <param name="isFunctional"></param>
        public InputOutputGraphic(IBlockView blockView, bool isFunctional)
        {
            // Prerequisite.
            this.isFunctional = isFunctional;

            // Extract parameters.
            this.blockView = blockView;

            // Must run before the geometry methods, which use the named XAML elements it creates.
            InitializeComponent();

            // DefineBlockGeometry must come before the isConstantBlock test below, because it is
            // what sets that flag.
            DefineBlockGeometry();
            DefineConnectionGeometry();

            // The Canvas.Left and Canvas.Top attached properties place this control inside its
            // parent Canvas at the block's position.
            SetValue(Canvas.LeftProperty, blockView.Position.X);
            SetValue(Canvas.TopProperty, blockView.Position.Y);

            blockCanvas.ToolTip = blockView.Description;
            ToolTipService.SetShowDuration(blockCanvas, ToolTipDurationMs);

            if (isFunctional)
            {
                blockCanvas.Cursor = Cursors.Hand;

                CreateContextMenu();

                titleTextBlock.Visibility = Visibility.Hidden;

                // A constant block keeps its constant in the value text blocks and blanks the
                // source text. Any other block, including a parameter id block, has both value
                // texts emptied right after UpdateBlockValueText filled them.
                if (isConstantBlock)
                {
                    sourceTextBlock.Text = "";
                }
                else
                {
                    leftValueTextBlock.Text = "";
                    rightValueTextBlock.Text = "";
                }

                blockCanvas.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
                blockCanvas.MouseLeftButtonUp += this.OnMouseLeftButtonUp;

                // Only a functional graphic follows later changes of the view; a display-only
                // graphic keeps the state it had at construction.
                blockView.SelectionStateChanged += this.OnSelectionStateChanged;
                blockView.Moved += this.OnMoved;
                blockView.ConfigurationChanged += this.OnConfigurationChanged;
                blockView.ErrorStateChanged += this.OnErrorStateChanged;
                blockView.DescriptionChanged += this.OnDescriptionChanged;
            }
            else
            {
                // In display-only mode all three text blocks are emptied whatever the block kind.
                // Presses are still reported, and a double click falls through as an ordinary
                // press because the double-click branch needs isFunctional.
                sourceTextBlock.Text = "";
                leftValueTextBlock.Text = "";
                rightValueTextBlock.Text = "";
                blockCanvas.MouseLeftButtonDown += this.OnMouseLeftButtonDown;

                // A default Thickness is zero on every side.
                mainCanvas.Margin = new Thickness();

                return;
            }
        }


        /// <summary>
        /// Defines the block geometry based on its configuration.
        /// </summary>
        private void DefineBlockGeometry()
        {
            // Exactly one outline and one value text block are visible: the left pair when
            // flipped, the right pair otherwise.
            if (blockView.IsFlipped)
            {
                // Flipped.
                leftBlockOutline.Visibility = Visibility.Visible;
                rightBlockOutline.Visibility = Visibility.Hidden;
                leftValueTextBlock.Visibility = Visibility.Visible;
                rightValueTextBlock.Visibility = Visibility.Hidden;
            }
            else
            {
                // Not flipped.
                leftBlockOutline.Visibility = Visibility.Hidden;
                rightBlockOutline.Visibility = Visibility.Visible;
                leftValueTextBlock.Visibility = Visibility.Hidden;
                rightValueTextBlock.Visibility = Visibility.Visible;
            }

            titleTextBlock.Text = blockView.Name;

            // The Count test keeps an empty property list from being indexed; such a block is
            // never treated as constant.
            isConstantBlock = ((blockView.Properties.Count > 0) && (blockView.Properties[0] is DecimalPropertyView));

            UpdateBlockValueText();

            // Selection and error state are read again from the view, so a rebuild after a
            // configuration change matches the current state.
            selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0;
            errorRectangle.Visibility = (blockView.IsShowingError ? Visibility.Visible : Visibility.Hidden);
        }


        /// <summary>
        /// The displayed value text depends on the content of the first property.
        /// </summary>
        private void UpdateBlockValueText()
        {
            // Constant.
            if (isConstantBlock)
            {
                // Extract parameters.
                if (blockView.Properties[0] is DecimalPropertyView constantProperty)
                {
                    // Both text blocks get the same text, and only the one made visible by
                    // DefineBlockGeometry shows it.
                    leftValueTextBlock.Text = constantProperty.Value.ToString();
                    rightValueTextBlock.Text = constantProperty.Value.ToString();
                    // First() throws InvalidOperationException if the block has no connection
                    // points.
                    blockView.Block.ConnectionPoints.First().Value = constantProperty.Value;
                }
            }

            // Output ParameterId.
            IPropertyView? parameterProperty = (blockView.Properties.Count > 0) ? blockView.Properties[0] : null;
            // This test is separate from the constant case. The parameter's string is shown, and
            // its raw value is copied to the first connection point each time the parameter
            // reports a change.
            if (parameterProperty is ParameterIdPropertyView parameterIdProperty)
            {
                leftValueTextBlock.Text = parameterIdProperty.StringValue;
                rightValueTextBlock.Text = parameterIdProperty.StringValue;
                parameterIdProperty.Parameter.OnValueChanged += (object sender, EventArgs args) => 
                {
                    blockView.Block.ConnectionPoints.First().Value = parameterIdProperty.Parameter.ValueRaw;
                };
            }
        }


        /// <summary>
        /// (Re)creates the graphic of the block's connection point.
        /// </summary>
        private void DefineConnectionGeometry()
        {
            // The old graphic is removed before a new one is made, so repeated configuration
            // changes do not stack graphics on the canvas.
            if (connectionPointGraphic is not null)
            {
                blockCanvas.Children.Remove(connectionPointGraphic);
                connectionPointGraphic = null;
            }

            if (blockView.ConnectionPoints.Count > 0)
            {
                // Only the first connection point is drawn, with its label hidden; a block with
                // none gets no connection point graphic.
                connectionPointGraphic = new ConnectionPointGraphic(blockView.ConnectionPoints[0], isFunctional);
                connectionPointGraphic.HideLabel = true;
                blockCanvas.Children.Add(connectionPointGraphic);
            }
        }


        private void CreateContextMenu()
        {
            // The Edit and Flip items are added once; OnContextMenuOpening stops the menu from
            // opening during a simulation.
            blockCanvas.ContextMenu = new ContextMenu();
            blockCanvas.ContextMenuOpening += OnContextMenuOpening;

            MenuItem menuItem;

            menuItem = new MenuItem();
            menuItem.Header = "Edit";
            menuItem.Click += OnEditPropertiesMenuItemClick;

            blockCanvas.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Flip";
            menuItem.Click += OnFlipMenuItemClick;

            blockCanvas.ContextMenu.Items.Add(menuItem);
        }


        /// <summary>
        /// We don't allow to open the menu while in simulation mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                // Marking ContextMenuOpening as handled stops the menu from opening.
                eventArguments.Handled = true;
            }
        }


        /// <summary>
        /// Raises the block editor for this block.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnEditPropertiesMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenPropertyDialog();
        }


        /// <summary>
        /// Flips the block.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArguments"></param>
        private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // Only the view's flag changes here; the outline and text sides follow the next time
            // DefineBlockGeometry runs, as it does on ConfigurationChanged.
            blockView.IsFlipped = !blockView.IsFlipped;
        }


        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // Do not take into account clicks while a simulation is running.
            if (blockView.IsSimulationRunning)
            {
                return;
            }

            // Check for double-click.
            if (isFunctional && (eventArguments.ClickCount == 2))
            {
                OpenPropertyDialog();
                blockView.NotifyMouseDoubleClick();
                return;
            }

            // Otherwise.
            Point position = eventArguments.GetPosition(blockCanvas);
            // The position is relative to blockCanvas, not to the whole diagram.
            blockView.NotifyLeftMouseButtonPressed(position.GetPosition());
        }


        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            // Do not take into account clicks while a simulation is running.
            if (blockView.IsSimulationRunning)
            {
                return;
            }

            Point position = eventArguments.GetPosition(blockCanvas);
            blockView.NotifyLeftMouseButtonReleased(position.GetPosition());
        }


        /// <summary>
        /// Moves the graphic to the block's new position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMoved(object sender, PointEventArgs e)
        {
            // Uses the position carried by the event instead of reading it from the view.
            SetValue(Canvas.LeftProperty, e.Position.X);
            SetValue(Canvas.TopProperty, e.Position.Y);
        }


        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            // Same order as in the constructor: the block geometry first, then the connection
            // point is rebuilt.
            DefineBlockGeometry();
            DefineConnectionGeometry();
        }


        private void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            selectionRectangle.Opacity = e.IsSelected ? SelectionOpacity : 0;
        }


        private void OnErrorStateChanged(object sender, ErrorStateChangedEventArgs e)
        {
            errorRectangle.Visibility = (e.IsInErrorState ? Visibility.Visible : Visibility.Hidden);
        }


        private void OnDescriptionChanged(object sender, TextChangedEventArgs e)
        {
            blockCanvas.ToolTip = e.NewText;
        }


        private void OpenPropertyDialog()
        {
            // A block without properties opens no dialog. ShowDialog blocks until the dialog
            // closes, and the value text is then refreshed whatever the dialog returned.
            if (blockView.Properties.Count > 0)
            {
                Window propertyDialog = new BlockPropertiesEditorWindow(blockView);
                propertyDialog.Owner = Application.Current.MainWindow;
                bool? result = propertyDialog.ShowDialog();

                UpdateBlockValueText();
            }
        }


        /// <summary>
        /// 'Undefined' strings are displayed in Italics in the UI.
        /// </summary>
        private void SetSourceText(string text)
        {
            if (text == "")
            {
                sourceTextBlock.FontStyle = FontStyles.Italic;
                sourceTextBlock.Text = "Undefined";
            }
            else
            {
                // Normal style must be set again, because an earlier empty text leaves the block
                // in italics.
                sourceTextBlock.FontStyle = FontStyles.Normal;
                sourceTextBlock.Text = text;
            }
        }
    }
}
