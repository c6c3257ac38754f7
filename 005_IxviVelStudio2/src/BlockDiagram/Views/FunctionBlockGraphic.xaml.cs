/*
 * Draws one block of a block diagram as a WPF control from an IBlockView: it sizes nested
 * canvases, builds a rounded title bar, centres an optional symbol, places a sequence-number badge
 * and adds one graphic per connection point. The constructor builds the block geometry first and
 * then the connection points, and a configuration change repeats both steps in that order. In
 * functional mode it listens to the view's events to redraw, reports mouse presses and releases in
 * block coordinates, and offers a context menu. In non-functional mode it only reports left-button
 * presses and stays as first drawn.
 */
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IxviVelStudio2.Extensions;

namespace IxviVelStudio2.BlockDiagram.Views;

public partial class FunctionBlockGraphic : UserControl
{
    /// <summary>
    /// How long the description tooltip stays open: 60 * 1000 ms is one minute.
    /// </summary>
    private const int ToolTipDurationMs = 60 * 1000;

    /// <summary>
    /// Layout sizes in WPF device-independent units. TitleBarHeight is the bottom of the header
    /// path, and the border heights add space above and below the block body.
    /// </summary>
    private const double TitleBarHeight = 18, Radius = 5, TopBorderHeight = 10, BottomBorderHeight = 10;

    /// <summary>
    /// ConnectionLength is the room left free on each side of the block for connection points. The
    /// main canvas is that much wider on both sides.
    /// </summary>
    private const double ConnectionLength = 16, SelectionOpacity = 0.2, FoundRectangleMargin = 5;

    private readonly IBlockView blockView;

    private MenuItem? changeNameMenuItem, changeSequenceMenuItem;

    /// <summary>
    /// Holds the connection point graphics currently on blockCanvas so that a rebuild can remove
    /// exactly those before adding new ones.
    /// </summary>
    private readonly List<ConnectionPointGraphic> connectionPointGraphics;

    private MenuItem? editPropertiesMenuItem;

    private MenuItem? findBlocksMenuItem, flipMenuItem;

    private MenuItem? hideFoundBlocksMenuItem;

    private readonly bool isFunctional;

    /// <summary>
    /// Stays null until a block with a symbol is drawn. OnPropertyValueChanged checks for null
    /// before pushing values.
    /// </summary>
    private SymbolGraphic? symbolGraphic;

    public FunctionBlockGraphic(IBlockView blockView, bool isFunctional)
    {
        connectionPointGraphics = new List<ConnectionPointGraphic>();

        this.blockView = blockView;
        this.isFunctional = isFunctional;

        // The named elements used below are created here, so this must run before any geometry is
        // set.
        InitializeComponent();

        DefineBlockGeometry();
        DefineConnectionGeometry();

        // Places the control at the block's position. The negative margin from DefineBlockGeometry
        // shifts the canvas so the block body, not the connection area, starts at this point.
        SetValue(Canvas.LeftProperty, blockView.Position.X);
        SetValue(Canvas.TopProperty, blockView.Position.Y);

        blockCanvas.ToolTip = blockView.Description;
        ToolTipService.SetShowDuration(blockCanvas, ToolTipDurationMs);

        if (isFunctional)
        {
            blockCanvas.Cursor = Cursors.Hand;
            sequenceCircle.Cursor = Cursors.Hand;

            CreateContextMenu();

            blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
            sequenceCircle.MouseLeftButtonDown += OnSequenceMouseLeftButtonDown;

            // These subscriptions exist only in functional mode, so a non-functional graphic does
            // not follow later moves, renames or reconfigurations.
            blockView.SelectionStateChanged += OnSelectionStateChanged;
            blockView.Moved += OnMoved;
            blockView.ConfigurationChanged += OnConfigurationChanged;
            blockView.SequenceNumberChanged += OnSequenceNumberChanged;
            blockView.PropertyValueChanged += OnPropertyValueChanged;
            blockView.NameChanged += OnNameChanged;
            blockView.FoundStateChanged += OnFoundStateChanged;
            blockView.SimulationStateChanged += OnSimulationStateChanged;
        }
        else
        {
            // Presses anywhere on the main canvas, including the connection area, are reported.
            // The margin is reset to zero, so the block body then sits ConnectionLength right of
            // and TopBorderHeight below Position.
            mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            mainCanvas.Margin = new Thickness();
        }
    }

    private void DefineBlockGeometry()
    {
        // Example: a 100 x 60 block gives a 132 x 80 main canvas with margin (-16, -10).
        // blockCanvas then sits at (16, 10) inside it.
        mainCanvas.Width = blockView.Width + ConnectionLength * 2;
        mainCanvas.Height = blockView.Height + TopBorderHeight + BottomBorderHeight;
        mainCanvas.Margin = new Thickness(-ConnectionLength, -TopBorderHeight, 0, 0);

        selectionRectangle.Width = mainCanvas.Width;
        selectionRectangle.Height = mainCanvas.Height;
        selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0;

        blockCanvas.Width = blockView.Width;
        blockCanvas.Height = blockView.Height;
        blockCanvas.SetValue(Canvas.LeftProperty, ConnectionLength);
        blockCanvas.SetValue(Canvas.TopProperty, TopBorderHeight);

        // Frames the block by 5 on every side. For 100 x 60 it is 110 x 70 at (11, 5), around
        // blockCanvas at (16, 10).
        foundRectangle.Width = blockView.Width + FoundRectangleMargin * 2;
        foundRectangle.Height = blockView.Height + FoundRectangleMargin * 2;
        foundRectangle.SetValue(Canvas.LeftProperty, ConnectionLength - FoundRectangleMargin);
        foundRectangle.SetValue(Canvas.TopProperty, FoundRectangleMargin);
        foundRectangle.Visibility = blockView.ShowFound ? Visibility.Visible : Visibility.Hidden;

        mainBlockRectangle.Width = blockView.Width;
        mainBlockRectangle.Height = blockView.Height;

        // Header outline inset by 1, because Radius - Radius + 1 is 1, with rounded top corners
        // and a flat bottom edge. For width 100 it runs (1,5), arc to (5,1), line to (94,1), arc
        // to (99,5), then down to (99,18), across to (1,18) and back to the start.
        var pathGeometry = new PathGeometry();

        var pathFigure = new PathFigure
        {
            StartPoint = new Point(Radius - Radius + 1, Radius)
        };

        // The arguments are end point, radius, rotation angle, not a large arc, clockwise sweep,
        // and stroked.
        pathFigure.Segments.Add(new ArcSegment
                                 (
                                     new Point(Radius, Radius - Radius + 1),
                                     new Size(Radius, Radius),
                                     90,
                                     false,
                                     SweepDirection.Clockwise,
                                     true
                                 )
       );

        pathFigure.Segments.Add(new LineSegment(new Point(blockView.Width - Radius - (Radius - Radius + 1), Radius - Radius + 1), true));

        pathFigure.Segments.Add(new ArcSegment
                                 (
                                     new Point(blockView.Width - (Radius - Radius + 1), Radius),
                                     new Size(Radius, Radius),
                                     90,
                                     false,
                                     SweepDirection.Clockwise,
                                     true
                                 )
       );

        pathFigure.Segments.Add(new LineSegment(new Point(blockView.Width - (Radius - Radius + 1), TitleBarHeight), true));
        pathFigure.Segments.Add(new LineSegment(new Point(Radius - Radius + 1, TitleBarHeight), true));
        pathFigure.Segments.Add(new LineSegment(new Point(Radius - Radius + 1, Radius), true));

        pathFigure.IsClosed = true;

        pathGeometry.Figures.Add(pathFigure);
        headerPath.Data = pathGeometry;

        titleTextBlock.Text = blockView.Name;
        titleTextBlock.Width = blockView.Width;
      
        // Cleared first so that a rebuild on configuration change replaces the symbol instead of
        // stacking a second one.
        symbolCanvas.Children.Clear();

        if (blockView.Symbol is not null)
        {
            symbolCanvas.Width = blockView.Width;
            symbolCanvas.Height = blockView.Height - TitleBarHeight;
            symbolCanvas.SetValue(Canvas.TopProperty, TitleBarHeight);

            // Centres the symbol in the area below the title bar. For a 100 x 60 block it is
            // placed at left 50 and top 21 inside symbolCanvas, which itself starts at y 18.
            // Current property values are pushed at once so the first drawing matches the block.
            symbolGraphic = new SymbolGraphic(blockView.Symbol);
            symbolGraphic.SetValue(Canvas.TopProperty, 0.5 * (blockView.Height - TitleBarHeight));
            symbolGraphic.SetValue(Canvas.LeftProperty, 0.5 * blockView.Width);

            symbolCanvas.Children.Add(symbolGraphic);

            foreach (var property in blockView.Properties)
            {
                symbolGraphic.UpdatePropertyValue(property.Name, property.LimitedLengthValue);
            }
        }

        // The badge sits at the block's bottom-right corner. This branch never sets it visible
        // again; only OnSimulationStateChanged does.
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

    private void DefineConnectionGeometry()
    {
        // Old graphics are removed before the list is cleared so that repeated rebuilds do not
        // leave duplicates on blockCanvas.
        foreach (var connectionPointGraphic in connectionPointGraphics)
        {
            blockCanvas.Children.Remove(connectionPointGraphic);
        }

        connectionPointGraphics.Clear();

        foreach (var connectionPointView in blockView.ConnectionPoints)
        {
            var connectionPointGraphic = new ConnectionPointGraphic(connectionPointView,
                                                                     isFunctional);
            blockCanvas.Children.Add(connectionPointGraphic);

            connectionPointGraphics.Add(connectionPointGraphic);
        }
    }

    private void CreateContextMenu()
    {
        // The menu is built once. OnContextMenuOpening then changes which items are visible each
        // time it opens.
        blockCanvas.ContextMenu = new ContextMenu();
        blockCanvas.ContextMenuOpening += OnContextMenuOpening;

        // The Properties item exists only when there is something to edit. Otherwise
        // editPropertiesMenuItem stays null, which is why the opening handler checks it.
        if (blockView.MultiPointConnectorViews.Count > 0 || blockView.Properties.Count > 0)
        {
            editPropertiesMenuItem = new MenuItem
            {
                Header = "Properties"
            };
            editPropertiesMenuItem.Click += OnEditPropertiesMenuItemClick;

            blockCanvas.ContextMenu.Items.Add(editPropertiesMenuItem);
        }

        flipMenuItem = new MenuItem
        {
            Header = "Flip"
        };
        flipMenuItem.Click += OnFlipMenuItemClick;

        blockCanvas.ContextMenu.Items.Add(flipMenuItem);

        findBlocksMenuItem = new MenuItem
        {
            Header = "Find"
        };
        findBlocksMenuItem.Click += OnFindBlocksMenuItemClick;

        blockCanvas.ContextMenu.Items.Add(findBlocksMenuItem);

        hideFoundBlocksMenuItem = new MenuItem
        {
            Header = "Hide"
        };
        hideFoundBlocksMenuItem.Click += OnHideFoundBlocksMenuItemClick;

        blockCanvas.ContextMenu.Items.Add(hideFoundBlocksMenuItem);
    }

    /// <summary>
    /// While a simulation runs, the sequence badge is hidden and disabled. The change is ignored
    /// for blocks without a sequence number.
    /// </summary>
    private void OnSimulationStateChanged(object? sender, SimulationStateChangedEventArgs e)
    {
        if (blockView.HasSequenceNumber)
        {
            sequenceCanvas.IsEnabled = !e.IsRunning;
            sequenceCanvas.Visibility = e.IsRunning ? Visibility.Hidden : Visibility.Visible;
        }
    }

    private void OnContextMenuOpening(object sender,
                                       ContextMenuEventArgs eventArguments)
    {
        // Editing items are hidden while a simulation runs. flipMenuItem is non-null here because
        // CreateContextMenu always creates it before this handler is attached.
        if (blockView.IsSimulationRunning)
        {
            if (editPropertiesMenuItem is not null)
            {
                editPropertiesMenuItem.Visibility = Visibility.Collapsed;
            }
            if (changeNameMenuItem is not null)
            {
                changeNameMenuItem.Visibility = Visibility.Collapsed;
            }
            if (changeSequenceMenuItem is not null)
            {
                changeSequenceMenuItem.Visibility = Visibility.Collapsed;
            }
            flipMenuItem!.Visibility = Visibility.Collapsed;
        } else
        {
            if (editPropertiesMenuItem is not null)
            {
                editPropertiesMenuItem.Visibility = Visibility.Visible;
            }
            if (changeNameMenuItem is not null)
            {
                changeNameMenuItem.Visibility = Visibility.Visible;
            }
            if (changeSequenceMenuItem is not null)
            {
                changeSequenceMenuItem.Visibility = Visibility.Visible;
            }
            flipMenuItem!.Visibility = Visibility.Visible;          
        }

        // Exactly one of Find and Hide is shown, chosen by whether found blocks are currently
        // marked.
        if (blockView.ShowFound)
        {
            findBlocksMenuItem!.Visibility = Visibility.Collapsed;
            hideFoundBlocksMenuItem!.Visibility = Visibility.Visible;
        } else
        {
            findBlocksMenuItem!.Visibility = Visibility.Visible;
            hideFoundBlocksMenuItem!.Visibility = Visibility.Collapsed;
        }
    }

    private void OnChangeNameMenuItemClick(object sender,
                                            RoutedEventArgs eventArguments)
    {
        OpenChangeNameDialog();
    }

    private void OnEditPropertiesMenuItemClick(object sender,
                                                RoutedEventArgs eventArguments)
    {
        OpenPropertyDialog();
    }

    private void OnFlipMenuItemClick(object sender,
                                      RoutedEventArgs eventArguments)
    {
        // Only toggles the view's flag. The control redraws only if the view then raises one of
        // the subscribed events.
        blockView.IsFlipped = !blockView.IsFlipped;
    }

    private void OnFindBlocksMenuItemClick(object sender,
                                      RoutedEventArgs eventArguments)
    {
        blockView.FindBlocks();
    }

    private void OnHideFoundBlocksMenuItemClick(object sender,
                                      RoutedEventArgs eventArguments)
    {
        blockView.HideFoundBlocks();
    }

    private void OnMouseLeftButtonDown(object sender,
                                        MouseButtonEventArgs eventArguments)
    {
        // Input is ignored during a simulation.
        if (blockView.IsSimulationRunning)
        {
            return;
        }

        // In non-functional mode double clicks fall through and are reported as ordinary presses.
        // Magnetic circuit blocks leave double-click handling to the view, and other blocks open
        // the property dialog and then OpenChangeNameDialog.
        if (isFunctional && eventArguments.ClickCount == 2)
        {
            if(blockView.Type == BlockType.MagneticCircuit)
            {
                blockView.NotifyMouseDoubleClick();
            } else
            {
                OpenPropertyDialog();
                OpenChangeNameDialog();
            }
        } else
        {
            // Converts to block coordinates by removing blockCanvas's offset inside mainCanvas.
            // For example, (20, 15) on the main canvas becomes (4, 5) from the block's top-left.
            // The GetPosition extension then converts the WPF point for the view.
            Point position = eventArguments.GetPosition(mainCanvas);

            position.X -= ConnectionLength;
            position.Y -= TopBorderHeight;

            blockView.NotifyLeftMouseButtonPressed(position.GetPosition());
        }
    }

    private void OnMouseLeftButtonUp(object sender,
                                      MouseButtonEventArgs eventArguments)
    {
        if (blockView.IsSimulationRunning)
        {
            return;
        }

        // The same offset correction as for presses, so press and release positions share one
        // origin.
        Point position = eventArguments.GetPosition(mainCanvas);

        position.X -= ConnectionLength;
        position.Y -= TopBorderHeight;

        blockView.NotifyLeftMouseButtonReleased(position.GetPosition());
    }

    private void OnSequenceMouseLeftButtonDown(object sender,
                                                MouseButtonEventArgs eventArguments)
    {
        if (blockView.IsSimulationRunning)
        {
            return;
        }

        // A double click on the badge is marked handled, so routed handlers further up the element
        // tree see it as consumed.
        if (eventArguments.ClickCount == 2)
        {
            eventArguments.Handled = true;
        }
    }

    private void OnFoundStateChanged(object? sender, FoundStateChangedEventArgs e)
    {
        foundRectangle.Visibility = e.IsFound ? Visibility.Visible : Visibility.Hidden;
    }

    private void OpenPropertyDialog()
    {
        // Modal and owned by the main window. ShowDialog blocks until the window is closed.
        Window window = new BlockPropertiesEditorWindow(blockView);

        window.Owner = Application.Current.MainWindow;
        window.ShowDialog();
    }

    private void OpenChangeNameDialog()
    {
    }

    private void OnConfigurationChanged(object? sender, EventArgs e)
    {
        // Rebuilds in the same order as the constructor: block geometry first, then connection
        // points.
        DefineBlockGeometry();
        DefineConnectionGeometry();
    }

    private void OnSequenceNumberChanged(object? sender,
                                          NewSequenceNumberEventArgs e)
    {
        // Updates only the text. The badge's position is set in DefineBlockGeometry.
        sequenceTextBlock.Text = e.SequenceNumber.ToString();
    }

    private void OnMoved(object? sender, PointEventArgs e)
    {
        // Follows the view's new position on the parent canvas in the same way as the constructor.
        SetValue(Canvas.LeftProperty, e.Position.X);
        SetValue(Canvas.TopProperty, e.Position.Y);
    }

    private void OnSelectionStateChanged(object? sender,
                                          SelectionStateChangedEventArgs e)
    {
        selectionRectangle.Opacity = e.IsSelected ? SelectionOpacity : 0;
    }

    /// <summary>
    /// Values are shown only through the symbol, so changes are dropped when the block has none.
    /// </summary>
    private void OnPropertyValueChanged(IBlockView block,
                                         IPropertyView property)
    {
        if (symbolGraphic is null)
        {
            return;
        }

        symbolGraphic.UpdatePropertyValue(property.Name, property.LimitedLengthValue);
    }

    private void OnNameChanged(object? sender, EventArgs e)
    {
        // Reads the current name from the view rather than from the event arguments.
        titleTextBlock.Text = blockView.Name;
    }
}
