/*
 * Draws a diagram block that shows one parameter, either as a read-only value or as an editor, and
 * places itself on a Canvas at the block view's position. The header shape, the connection point
 * graphic and the parameter control are built in that order, because the parameter control reads
 * the connection point's direction. A functional instance subscribes to the block view's events
 * and rebuilds those three parts whenever the configuration changes. A non-functional instance
 * only forwards left button presses. Mouse positions are shifted by the side and top border
 * offsets, so the block view receives coordinates relative to the block body.
 */
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.BlockDiagram;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Parameters;
using IxviVelStudio2.Extensions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BelsaBex.Ots.BlockDiagram.Events;
using BindingMode = System.Windows.Data.BindingMode;
using TextChangedEventArgs = BelsaBex.Ots.BlockDiagram.Events.TextChangedEventArgs;

namespace IxviVelStudio2.BlockDiagram.Views;

/// <summary>
/// Interaction logic for ParameterInputOutput.xaml
/// </summary>
public partial class ParameterInputOutput : UserControl
{
    /// <summary>
    /// Keeps the tooltip visible for 60000 ms, which is one minute.
    /// </summary>
    private const int ToolTipDurationMs = 60000;
    private const double TitleBarHeight = 18;
    private const double Radius = 5;
    private const double TopBorderHeight = 10;
    private const double BottomBorderHeight = 10;
    /// <summary>
    /// Horizontal space kept on each side of the block body; it widens the outer canvas, offsets
    /// the body and is subtracted from mouse positions.
    /// </summary>
    private const double ConnectionLength = 16;
    private const double SelectionOpacity = 0.2;
    private const double FoundRectangleMargin = 5;
    /// <summary>
    /// Supplies the block's size, position, properties and connection points, and raises the events
    /// that drive every later update.
    /// </summary>
    private readonly IBlockView blockView;
    private ConnectionPointGraphic? connectionPointGraphic;
    private readonly bool isFunctional;
    /// <summary>
    /// Current value display or editor; its Tag holds the parameter it was built for, so the next
    /// rebuild knows which bindings to clear.
    /// </summary>
    private FrameworkElement? _parameterControl;

    public ParameterInputOutput(IBlockView blockView, bool isFunctional)
    {
        this.blockView = blockView;
        this.isFunctional = isFunctional;

        InitializeComponent();

        // The connection graphic must exist before GetParameterControl, which reads its connection
        // point direction.
        DefineBlockGeometry();
        DefineConnectionGeometry();
        GetParameterControl();

        SetValue(Canvas.LeftProperty, blockView.Position.X);
        SetValue(Canvas.TopProperty, blockView.Position.Y);
        blockCanvas.ToolTip = blockView.Description;
        ToolTipService.SetShowDuration(blockCanvas, ToolTipDurationMs);

        // Only functional instances get the hand cursor, context menu and block view
        // subscriptions; a non-functional one never updates after construction.
        if (isFunctional)
        {
            blockCanvas.Cursor = Cursors.Hand;
            CreateContextMenu();
            blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
            blockView.SelectionStateChanged += OnSelectionStateChanged;
            blockView.Moved += OnMoved;
            blockView.ConfigurationChanged += OnConfigurationChanged;
            blockView.ErrorStateChanged += OnErrorStateChanged;
            blockView.DescriptionChanged += OnDescriptionChanged;
        }
        else
        {
            ParameterName.Text = "";
            blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            // Replaces the negative margin set by DefineBlockGeometry, so the outer canvas, border
            // areas included, starts at the control's origin.
            mainCanvas.Margin = new Thickness(0);
        }
    }

    /// <summary>
    /// Removes any earlier graphic first, so repeated configuration changes do not stack graphics;
    /// only the first connection point is drawn, with its label hidden, and the field stays null
    /// when there are none.
    /// </summary>
    private void DefineConnectionGeometry()
    {
        if (connectionPointGraphic != null)
        {
            blockCanvas.Children.Remove(connectionPointGraphic);
            connectionPointGraphic = null;
        }

        if (blockView.ConnectionPoints.Count > 0)
        {
            connectionPointGraphic = new ConnectionPointGraphic(blockView.ConnectionPoints[0], isFunctional);
            connectionPointGraphic.HideLabel = true;
            blockCanvas.Children.Add(connectionPointGraphic);
        }
    }

    private void CreateContextMenu()
    {
        blockCanvas.ContextMenu = new ContextMenu();
        blockCanvas.ContextMenuOpening += OnContextMenuOpening;

        var item = new MenuItem();
        item.Header = "Edit";
        item.Click += OnEditPropertiesMenuItemClick;
        blockCanvas.ContextMenu.Items.Add(item);
        item = new MenuItem();
        item.Header = "Flip";
        item.Click += OnFlipMenuItemClick;
        blockCanvas.ContextMenu.Items.Add(item);
    }

    /// <summary>
    /// Marking the event handled stops the menu from opening while a simulation runs.
    /// </summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
    {
        if (blockView.IsSimulationRunning)
        {
            eventArguments.Handled = true;
        }
    }

    private void OnEditPropertiesMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        OpenPropertyDialog();
    }

    private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        blockView.IsFlipped = !blockView.IsFlipped;
    }

    /// <summary>
    /// Clicks are ignored during simulation. A double click on a functional block opens the dialog
    /// and returns, so no press is reported for the second click. Example: a click at (30, 25) on
    /// mainCanvas is reported as (14, 15), because the body sits 16 across and 10 down.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
        if (blockView.IsSimulationRunning)
        {
            return;
        }
        if (isFunctional )
        {
            if ( eventArguments.ClickCount == 2)
            {
                OpenPropertyDialog();
                blockView.NotifyMouseDoubleClick();
                return;
            }
        }
        var mousePosition = eventArguments.GetPosition(mainCanvas);
        mousePosition.X -= ConnectionLength;
        mousePosition.Y -= TopBorderHeight;
        blockView.NotifyLeftMouseButtonPressed(mousePosition.GetPosition());
    }

    /// <summary>
    /// Wired only for functional instances, so a non-functional block reports presses but never
    /// releases.
    /// </summary>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
    {
        if (blockView.IsSimulationRunning)
        {
            return;
        }
        var mousePosition = eventArguments.GetPosition(mainCanvas);
        mousePosition.X -= ConnectionLength;
        mousePosition.Y -= TopBorderHeight;
        blockView.NotifyLeftMouseButtonReleased(mousePosition.GetPosition());
    }

    private void OnMoved(object? sender, PointEventArgs e)
    {
        // Keeps the control's Canvas position in step with the block view after a move.
        SetValue(Canvas.LeftProperty, e.Position.X);
        SetValue(Canvas.TopProperty, e.Position.Y);
    }

    /// <summary>
    /// Repeats the constructor's build order, for the same dependency on the connection graphic.
    /// </summary>
    private void OnConfigurationChanged(object? sender, EventArgs e)
    {
        DefineBlockGeometry();
        DefineConnectionGeometry();
        GetParameterControl();
    }

    private void OnSelectionStateChanged(object? sender, SelectionStateChangedEventArgs e)
    {
        selectionRectangle.Opacity = e.IsSelected ? SelectionOpacity : 0;
    }
    private void OnErrorStateChanged(object? sender, ErrorStateChangedEventArgs e)
    {
    }

    private void OnDescriptionChanged(object? sender, TextChangedEventArgs e)
    {
        blockCanvas.ToolTip = e.NewText;
    }
    /// <summary>
    /// Does nothing for a block without properties. ShowDialog blocks until the dialog closes, so
    /// the control is rebuilt only afterwards, picking up any edits.
    /// </summary>
    private void OpenPropertyDialog()
    {
        if (blockView.Properties.Count > 0)
        {
            Window dialog = new BlockPropertiesEditorWindow(blockView);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            GetParameterControl();
        }
   }


    /// <summary>
    /// Tears down the previous control by clearing the bindings that match the kind that was
    /// created, then builds a new one. A writable output gets a ComboBox for a ListParameter or a
    /// TextBox for a RangeParameter; anything else gets a bound TextBlock.
    /// </summary>
    private void GetParameterControl()
    {
        if (_parameterControl!=null)
        {

            if (_parameterControl.Tag is IParameter parameterFound)
            {
                // This condition mirrors the one used at creation, so each clear targets the
                // properties that were actually bound.
                if (connectionPointGraphic.View.ConnectionPoint.Direction == SignalDirection.Output && !parameterFound.IsReadOnly)
                {
                    if (parameterFound is ListParameter )
                    {
                        BindingOperations.ClearBinding(_parameterControl, Selector.SelectedItemProperty);
                        BindingOperations.ClearBinding(_parameterControl, ItemsControl.ItemsSourceProperty);
                    }
                    else if (parameterFound is RangeParameter )
                    {
                        BindingOperations.ClearBinding(_parameterControl, TextBox.TextProperty);
                    }

                }
                else
                {
                    BindingOperations.ClearBinding(_parameterControl, TextBlock.TextProperty);

                }
            }
            blockCanvas.Children.Remove(_parameterControl);
            _parameterControl = null;
        }
        IParameter selectedParameter = null;
        // Only the first property is considered, and only when it is a ParameterIdPropertyView.
        // Otherwise no control is created and ParameterName keeps its previous text.
        if (blockView.Properties.FirstOrDefault() is ParameterIdPropertyView parameterIdPropertyView)
        {
            selectedParameter = parameterIdPropertyView.Parameter;
        }
        if (selectedParameter != null)
        {
            // For example, id "P1" with description "Gain" shows as "P1: Gain".
            ParameterName.Text = selectedParameter.ParameterId+": "+selectedParameter.UserDescription;
            if (connectionPointGraphic.View.ConnectionPoint.Direction == SignalDirection.Output && !selectedParameter.IsReadOnly)
            {
                // Each rebuild pushes the parameter's raw value onto the output connection point.
                connectionPointGraphic.View.ConnectionPoint.Value = selectedParameter.ValueRaw;
                if (selectedParameter is ListParameter listItems)
                {
                     var comboBox = new ComboBox
                    {
                        Width = 180,
                        Height = 50,
                        IsEnabled = !listItems.IsReadOnly,
                        Tag = selectedParameter
                    };
                    var selectedItemsBinding = new Binding("Options") { Source = listItems };
                    // The selection writes back to DisplayValue as soon as it changes, while the
                    // item list comes from Options.
                    var displayValueBinding = new Binding("DisplayValue") { Source = listItems, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    comboBox.Cursor = Cursors.Hand;
                    comboBox.SetBinding(ItemsControl.ItemsSourceProperty, selectedItemsBinding);
                    comboBox.SetBinding(Selector.SelectedItemProperty, displayValueBinding);
                    _parameterControl = comboBox;

                }
                else if (selectedParameter is RangeParameter   numericItems)
                {
                    var textBox = new TextBox
                    {
                        Width = 180,
                        Height = 50,
                        IsEnabled = !numericItems.IsReadOnly,
                        Tag = selectedParameter
                    };
                    // TextBox.Text bindings push to the source on lost focus by default;
                    // UpdateTarget fills in the current value at once.
                    var textBinding = new Binding("DisplayValue") { Source = numericItems, Mode = BindingMode.TwoWay };
                    textBox.SetBinding(TextBox.TextProperty, textBinding).UpdateTarget();
                    // Pressing Enter commits the typed text to DisplayValue without waiting for
                    // focus to leave.
                    textBox.KeyUp += (sender, e) =>
                    {
                        if (e.Key == Key.Enter)
                        {
                            var be = BindingOperations.GetBindingExpression((TextBox)sender, TextBox.TextProperty);
                                be?.UpdateSource();
                        }
                    };
                    _parameterControl = textBox;
                }
            }
            else
            {
                // Inputs and read-only parameters are shown as wrapped text only.
                var textBlock = new TextBlock
                {
                    Width = 180,
                    Height = 50,
                    Tag = selectedParameter,
                    TextWrapping = TextWrapping.Wrap
                };
                _parameterControl = textBlock;
                var textBinding = new Binding("DisplayValue") {Source = selectedParameter, Mode = BindingMode.TwoWay};
                textBlock.SetBinding(TextBlock.TextProperty, textBinding).UpdateTarget();

            }

            // A writable output whose parameter is neither a list nor a range leaves the field
            // null, so nothing is added.
            if (_parameterControl!=null)
            {
                blockCanvas.Children.Add(_parameterControl);
                // Places the control 10 across and 20 down inside the block body, just below the
                // 18-unit header.
                Canvas.SetTop(_parameterControl, 20);
                Canvas.SetLeft(_parameterControl, 10);
            }
        }
    }

    /// <summary>
    /// Makes the outer canvas larger than the block and pulls it back with a negative margin, so
    /// the body lines up with the control's origin. Example: a 200 by 100 block gives a 232 by 120
    /// canvas, margin (-16, -10), with the body at (16, 10).
    /// </summary>
    private void DefineBlockGeometry()
    {
        mainCanvas.Width = blockView.Width + ConnectionLength * 2;
        mainCanvas.Height = blockView.Height + TopBorderHeight + BottomBorderHeight;
        mainCanvas.Margin = new Thickness(-ConnectionLength, -TopBorderHeight, 0, 0);
      
        selectionRectangle.Width = mainCanvas.Width ;
        selectionRectangle.Height = mainCanvas.Height;
        selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0;

        blockCanvas.Width = blockView.Width ;
        blockCanvas.Height = blockView.Height;
        blockCanvas.SetValue(Canvas.LeftProperty, ConnectionLength);
        blockCanvas.SetValue(Canvas.TopProperty, TopBorderHeight);

        mainBlockRectangle.Width = blockView.Width;
        mainBlockRectangle.Height = blockView.Height;

        // Header outline inset by 1 unit with rounded top corners of radius 5. For width 200 it
        // runs from (1, 5) through arcs and lines to (199, 5), down to (199, 18) and back along y
        // = 18 to close.
        var pathGeometry = new PathGeometry();
        var figure = new PathFigure();
        figure.StartPoint = new Point(1, Radius);
        figure.Segments.Add(new ArcSegment(new Point(Radius, 1), new Size(Radius, Radius), 90, false, SweepDirection.Clockwise, true));
        figure.Segments.Add(new LineSegment(new Point(blockView.Width - Radius - 1, 1), true));
        figure.Segments.Add(new ArcSegment(new Point(blockView.Width - 1, Radius), new Size(Radius, Radius), 90, false, SweepDirection.Clockwise, true));
        figure.Segments.Add(new LineSegment(new Point(blockView.Width - 1, TitleBarHeight), true));
        figure.Segments.Add(new LineSegment(new Point(1, TitleBarHeight), true));
        figure.Segments.Add(new LineSegment(new Point(1, Radius), true));
        figure.IsClosed = true;
        pathGeometry.Figures.Add(figure);
        headerPath.Data = pathGeometry;
    }
}
