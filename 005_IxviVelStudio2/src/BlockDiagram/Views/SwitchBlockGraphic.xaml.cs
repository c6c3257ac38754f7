/*
 * Draws a switch block on a canvas and keeps it in step with its block view. The constructor sizes
 * the outline, then places a contact for each connection point, then draws a line from one
 * numbered input contact to the output contact. Each change on the "S" input moves that line to
 * the input whose number equals the new value and recolours it. Instances created as functional
 * get hand cursors, a context menu and model-event handlers. Other instances only forward left
 * clicks. Value changes are run on the UI thread through Dispatcher.Invoke before any element is
 * touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using IxviVelStudio2.Extensions;

namespace IxviVelStudio2.BlockDiagram.Views;

public partial class SwitchBlockGraphic
{
    /// <summary>
    /// Sixty seconds, passed to ToolTipService as the tooltip show duration.
    /// </summary>
    private const int ToolTipDurationMs = 60000;
    private const double TitleBarHeight = 18.0;
    private const double Radius = 5.0;
    private const double TopBorderHeight = 10.0;
    private const double BottomBorderHeight = 10.0;
    /// <summary>
    /// Horizontal space reserved on each side of the block for connection stubs; it is also
    /// subtracted from mouse positions to get block coordinates.
    /// </summary>
    private const double ConnectionLength = 16.0;
    private const double SelectionOpacity = 0.2;
    /// <summary>
    /// The found rectangle extends this far beyond the block on every side.
    /// </summary>
    private const double FoundRectangleMargin = 5.0;

    private readonly List<ConnectionPointGraphic> _connectionPointGraphics = new();
    private readonly DropShadowEffect _offGlowEffect;
    private readonly DropShadowEffect _onGlowEffect;
    /// <summary>
    /// Input contacts other than "S", numbered 0, 1, 2… in the order they appear in
    /// ConnectionPoints; UpdateSwitchLine searches this list by ContactValue.
    /// </summary>
    private readonly List<SwitchContact> _switchOptionContacts = new();
    private readonly IBlockView _blockView;
    private readonly bool _isFunctional;
    /// <summary>
    /// Set to the last non-input connection point that is not named "S".
    /// </summary>
    private SwitchContact _outputContact;
    private SwitchContact _switchContact;
    /// <summary>
    /// Null until a line is first drawn; each update removes the old line before adding a new one.
    /// </summary>
    private Line? _switchLine;
    /// <summary>
    /// Nullable; OnContextMenuOpening checks these for null before changing their visibility.
    /// </summary>
    private MenuItem? _changeNameMenuItem;
    private MenuItem? _changeSequenceMenuItem;
    private MenuItem? _editPropertiesMenuItem;
    private MenuItem _findBlocksMenuItem;
    private MenuItem _flipMenuItem;
    private MenuItem _hideFoundBlocksMenuItem;

    public SwitchBlockGraphic(IBlockView blockView, bool isFunctional)
    {
        _blockView = blockView;
        _isFunctional = isFunctional;

        // Must run before FindResource and before any named XAML element below is used.
        InitializeComponent();

        _onGlowEffect = new DropShadowEffect
                        {
                            ShadowDepth = 0,
                            Color = (Color)FindResource("LogicOnColour"),
                            BlurRadius = 10.0,
                            Opacity = 1.0
                        };

        _offGlowEffect = new DropShadowEffect
                         {
                             ShadowDepth = 0,
                             Color = (Color)FindResource("LogicOffColour"),
                             BlurRadius = 10.0
                         };

        // Contacts must exist before UpdateSwitchLine reads their canvas positions, so this order
        // is required.
        DefineBlockGeometry();
        DefineConnectionGeometry();

        SetValue(Canvas.LeftProperty, blockView.Position.X);
        SetValue(Canvas.TopProperty, blockView.Position.Y);

        blockCanvas.ToolTip = blockView.Description;

        ToolTipService.SetShowDuration(blockCanvas, ToolTipDurationMs);

        // A functional block gets interaction and model subscriptions. A non-functional block only
        // forwards left presses from mainCanvas and drops the negative margin set by
        // DefineBlockGeometry.
        if (isFunctional)
        {
            blockCanvas.Cursor = Cursors.Hand;
            sequenceCircle.Cursor = Cursors.Hand;

            CreateContextMenu();

            blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
            sequenceCircle.MouseLeftButtonDown += OnSequenceMouseLeftButtonDown;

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
            mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            mainCanvas.Margin = new Thickness(0);
        }

        // Starts with the line on input 0; if no option contact has value 0, nothing is drawn.
        UpdateSwitchLine(0);
    }

    // Method to define the geometry of blocks.
    private void DefineBlockGeometry()
    {
        // Example: a 100×60 block gives a 132×80 main canvas, with 16 added on each side and 10
        // added above and below.
        mainCanvas.Width = _blockView.Width + 2 * ConnectionLength;
        mainCanvas.Height = _blockView.Height + TopBorderHeight + BottomBorderHeight;

        // Move the image so that the 0,0 position matches the position (0,0) of the block image
        mainCanvas.Margin = new Thickness(-ConnectionLength, -TopBorderHeight, 0, 0);

        // Selection rectangle.
        selectionRectangle.Width = mainCanvas.Width;
        selectionRectangle.Height = mainCanvas.Height;
        selectionRectangle.Opacity = _blockView.IsSelected ? SelectionOpacity : 0.0;

        // Block canvas.
        blockCanvas.Width = _blockView.Width;
        blockCanvas.Height = _blockView.Height;
        // Placing the block at (16,10) inside mainCanvas puts it at this control's own origin once
        // the (-16,-10) margin is applied.
        blockCanvas.SetValue(Canvas.LeftProperty, ConnectionLength);
        blockCanvas.SetValue(Canvas.TopProperty, TopBorderHeight);

        // Found rectangle.
        foundRectangle.Width = _blockView.Width + 2 * FoundRectangleMargin;
        foundRectangle.Height = _blockView.Height + 2 * FoundRectangleMargin;
        // For a 100×60 block the found rectangle is 110×70 at (11,5), a 5-unit frame around the
        // block.
        foundRectangle.SetValue(Canvas.LeftProperty, ConnectionLength - FoundRectangleMargin);
        foundRectangle.SetValue(Canvas.TopProperty, TopBorderHeight - FoundRectangleMargin);
        foundRectangle.Visibility = _blockView.ShowFound ? Visibility.Visible : Visibility.Hidden;

        // Sequence number circle.
        if (_blockView.HasSequenceNumber && _isFunctional )
        {
            // Puts the sequence circle at the block's bottom-right corner, using the block's width
            // and height as offsets.
            sequenceCanvas.SetValue(Canvas.TopProperty, _blockView.Height);
            sequenceCanvas.SetValue(Canvas.LeftProperty, _blockView.Width);
            sequenceTextBlock.Text = _blockView.SequenceNumber.ToString();
        }
        else
        {
            // Once hidden here, it is shown again only by OnSimulationStateChanged.
            sequenceCanvas.Visibility = Visibility.Hidden;
        }
    }

    // Method to define the geometry of connections. Note that, at present, connections are fixed in length at ConnectionLength (16.0).
    private void DefineConnectionGeometry()
    {
        // Removes the graphics from any previous run so that a rebuild from OnConfigurationChanged
        // does not stack duplicates on the canvas.
        foreach (ConnectionPointGraphic connectionPointGraphic in _connectionPointGraphics)
        {
            blockCanvas.Children.Remove(connectionPointGraphic);
        }

        foreach(SwitchContact switchContact in _switchOptionContacts) 
        {
            blockCanvas.Children.Remove(switchContact);
        }

        blockCanvas.Children.Remove(_outputContact);
        blockCanvas.Children.Remove(_switchContact);
        _connectionPointGraphics.Clear();
        _switchOptionContacts.Clear();

        // Counter that assigns each option input its contact number.
        int i=0;
        foreach (IConnectionPointView connectionPointView in _blockView.ConnectionPoints)
        {
            ConnectionPointGraphic connectionPointGraphic = new(connectionPointView, _isFunctional);

            blockCanvas.Children.Add(connectionPointGraphic);

            bool isInput = (connectionPointView.SignalDirection == SignalDirection.Input);

            // The connection point named "S" is the selector; its value chooses which input is
            // joined to the output.
            if (connectionPointView.Name == "S")
            {
                SwitchContact switchContact = new(connectionPointView, isInput);
                _switchContact = switchContact;

                connectionPointView.ValueChanged += SwitchValueChanged;
                blockCanvas.Children.Add(switchContact);
            }
            else if (!isInput)
            {
                // Any output becomes the output contact; if there are several outputs, the last
                // one wins. Line2 is extended down to its Y position.
                SwitchContact switchContact = new(connectionPointView, isInput);
                if (!isInput)
                {
                    _outputContact = switchContact;
                }

                blockCanvas.Children.Add(switchContact);
                Line2.Y2 = connectionPointView.RelativePosition.Y;
            }
            else
            {
                // An option input is labelled with its number i; the line is attached to it later
                // by UpdateSwitchLine.
                SwitchContact switchContact = new(connectionPointView, isInput, i);
                // Y value not set because update UpdateSwitchLine() added to this.switchOptionContacts
                blockCanvas.Children.Add(switchContact);
                _switchOptionContacts.Add(switchContact);
                i++;
            }

            // Every connection point, including "S" and the output, also gets a
            // ConnectionPointGraphic beneath its contact.
            _connectionPointGraphics.Add(connectionPointGraphic);
        }
    }

    private void SwitchValueChanged(object sender, ConnectorValueChangedEventArgs e)
    {
        // The selector value is read as an integer; for example, 2 joins the third option input to
        // the output.
        int newValue = e.NewValue.AsInt;

        Dispatcher.Invoke(() =>
        {
            UpdateSwitchLine(newValue);

            // Logic selectors colour Line1 and Line2 with an on or off glow according to the
            // boolean value. Other signal types use the numeric brush with no glow.
            if (_switchContact.ConnectionPointView.SignalType == SignalType.Logic)
            {
                if (e.NewValue.AsBool)
                {
                    Line1.Effect = _onGlowEffect;
                    Line1.Stroke = (Brush)FindResource("LogicOn");
                    Line2.Effect = _onGlowEffect;
                    Line2.Stroke = (Brush)FindResource("LogicOn");
                }
                else
                {
                    Line1.Effect = _offGlowEffect;
                    Line1.Stroke = (Brush)FindResource("LogicOff");
                    Line2.Effect = _offGlowEffect;
                    Line2.Stroke = (Brush)FindResource("LogicOff");
                }
            }
            else
            {
                Line1.Effect = null;
                Line1.Stroke = (Brush)FindResource("Numeric");
                Line2.Effect = null;
                Line2.Stroke = (Brush)FindResource("Numeric");
            }
        });
    }

    private void UpdateSwitchLine(int newValue)
    {
        if (_switchLine != null)
        {
            blockCanvas.Children.Remove(_switchLine);
        }

        // Takes the first contact whose number matches. If none matches, for example a negative
        // value or one past the last input, the old line is already gone and no new line is drawn.
        var go = this._switchOptionContacts.FirstOrDefault(s => s.ContactValue == newValue);
        if (go is not null)
        {
            double x1, y1, x2, y2;
            // When flipped, the line runs from the option contact's left edge to the output's left
            // edge plus the option contact's width less 1. Otherwise it runs from the option
            // contact's right edge to the output's left edge. Both ends sit at the contacts'
            // vertical centres.
            if (_blockView.IsFlipped)
            {
                x1 = Canvas.GetLeft(go);
                y1 = Canvas.GetTop(go) + go.Height * 0.5;
                x2 = Canvas.GetLeft(_outputContact) + go.Width - 1;
                y2 = Canvas.GetTop(_outputContact) + _outputContact.Height * 0.5;
            }
            else
            {
                x1 = Canvas.GetLeft(go) + go.Width - 1;
                y1 = Canvas.GetTop(go) + go.Height * 0.5;
                x2 = Canvas.GetLeft(_outputContact);
                y2 = Canvas.GetTop(_outputContact) + _outputContact.Height * 0.5;
            }

            _switchLine = new Line
            {
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2,
                StrokeThickness = 3.0,
                Stroke = Brushes.Black,
                StrokeEndLineCap = PenLineCap.Round
            };

            blockCanvas.Children.Add(_switchLine);
        }
    }

    private void CreateContextMenu()
    {
        // The Properties item is added only when the block has multi-point connectors or
        // properties. Flip, Find and Hide are always added.
        blockCanvas.ContextMenu = new ContextMenu();
        blockCanvas.ContextMenuOpening += OnContextMenuOpening;

        // '_editPropertiesMenuItem' is only added if this switch block has connections or properties (same condition as for a normal block).
        if (_blockView.MultiPointConnectorViews.Count > 0 || _blockView.Properties.Count > 0)
        {
            _editPropertiesMenuItem = new MenuItem() { Header = "Properties" };
            _editPropertiesMenuItem.Click += OnEditPropertiesMenuItemClick;
            _ = blockCanvas.ContextMenu.Items.Add(_editPropertiesMenuItem);
        }

        _flipMenuItem = new MenuItem() { Header = "Flip" };
        _flipMenuItem.Click += OnFlipMenuItemClick;
        _ = blockCanvas.ContextMenu.Items.Add(_flipMenuItem);

        _findBlocksMenuItem = new MenuItem() { Header = "Find" };
        _findBlocksMenuItem.Click += OnFindBlocksMenuItemClick;
        _ = blockCanvas.ContextMenu.Items.Add(_findBlocksMenuItem);

        _hideFoundBlocksMenuItem = new MenuItem() { Header = "Hide" };
        _hideFoundBlocksMenuItem.Click += OnHideFoundBlocksMenuItemClick;
        _ = blockCanvas.ContextMenu.Items.Add(_hideFoundBlocksMenuItem);
    }

    private void OnSimulationStateChanged(object sender, SimulationStateChangedEventArgs e)
    {
        // The sequence circle is disabled and hidden while a simulation runs. Once it stops, it is
        // shown only for functional blocks that have a sequence number.
        sequenceCanvas.IsEnabled = !e.IsRunning;
        sequenceCanvas.Visibility = !e.IsRunning && _blockView.HasSequenceNumber && _isFunctional ? Visibility.Visible : Visibility.Hidden;
    }

    private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
    {
        // Runs each time the menu opens, so it reflects the current state. During a simulation the
        // editing items are collapsed. Find and Hide are swapped according to ShowFound.
        if (_blockView.IsSimulationRunning)
        {
            if (_editPropertiesMenuItem != null)
            {
                _editPropertiesMenuItem.Visibility = Visibility.Collapsed;
            }

            if (_changeNameMenuItem != null)
            {
                _changeNameMenuItem.Visibility = Visibility.Collapsed;
            }

            if (_changeSequenceMenuItem != null)
            {
                _changeSequenceMenuItem.Visibility = Visibility.Collapsed;
            }

            _flipMenuItem.Visibility = Visibility.Collapsed;
        }
        else
        {
            if (_editPropertiesMenuItem != null)
            {
                _editPropertiesMenuItem.Visibility = Visibility.Visible;
            }

            if (_changeNameMenuItem != null)
            {
                _changeNameMenuItem.Visibility = Visibility.Visible;
            }

            if (_changeSequenceMenuItem != null)
            {
                _changeSequenceMenuItem.Visibility = Visibility.Visible;
            }

            _flipMenuItem.Visibility = Visibility.Visible;
        }

        if (_blockView.ShowFound)
        {
            _findBlocksMenuItem.Visibility = Visibility.Collapsed;
            _hideFoundBlocksMenuItem.Visibility = Visibility.Visible;
        }
        else
        {
            _findBlocksMenuItem.Visibility = Visibility.Visible;
            _hideFoundBlocksMenuItem.Visibility = Visibility.Collapsed;
        }
    }

    private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        OpenChangeNameDialog();
    }

    private void OnEditPropertiesMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        OpenPropertyDialog();
    }

    private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        _blockView.IsFlipped = !_blockView.IsFlipped;
    }

    private void OnFindBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        _blockView.FindBlocks();
    }

    private void OnHideFoundBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
        _blockView.HideFoundBlocks();
    }


    // Methods to handle input events.
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
        // Ignores all block clicks while a simulation runs.
        if (_blockView.IsSimulationRunning)
        {
            return;
        }

        // A double-click on a functional block either notifies a Menu block or opens the
        // properties dialog and then the name dialog. Any other press is reported as a press.
        if (_isFunctional && eventArguments.ClickCount == 2)
        {
            // "Double-click" message sent to menu blocks for, inter alia, finding ADC read channel.
            if (_blockView.Type == BlockType.Menu)
            {
                _blockView.NotifyMouseDoubleClick();
            }
            else
            {
                OpenPropertyDialog();
                OpenChangeNameDialog();
            }
        }
        else
        {
            // Converts to block coordinates; for example, (26,15) on mainCanvas becomes (10,5).
            Point mousePosition = eventArguments.GetPosition(mainCanvas);
            mousePosition.X -= ConnectionLength;
            mousePosition.Y -= TopBorderHeight;
            _blockView.NotifyLeftMouseButtonPressed(mousePosition.GetPosition());
        }
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
    {
        if (_blockView.IsSimulationRunning)
        {
            return;
        }

        Point mousePosition = eventArguments.GetPosition(mainCanvas);

        mousePosition.X -= ConnectionLength;
        mousePosition.Y -= TopBorderHeight;

        _blockView.NotifyLeftMouseButtonReleased(mousePosition.GetPosition());
    }

    private void OnSequenceMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
        if (_blockView.IsSimulationRunning)
        {
            return;
        }

        // Marks double-clicks on the sequence circle as handled so they are not routed on as a
        // block double-click.
        if (eventArguments.ClickCount == 2)
        {
            eventArguments.Handled = true;
        }
    }

    private void OnFoundStateChanged(object sender, FoundStateChangedEventArgs e)
    {
        foundRectangle.Visibility = e.IsFound ? Visibility.Visible : Visibility.Hidden;
    }

    private void OpenPropertyDialog()
    {
        // Opens a modal dialog owned by the main window; ShowDialog returns only when it closes.
        Window propertyDialog = new BlockPropertiesEditorWindow(_blockView)
                                { Owner = Application.Current.MainWindow };
        propertyDialog.ShowDialog();
    }

    private void OpenChangeNameDialog()
    {
    }

    // Methods to handle model events.
    private void OnConfigurationChanged(object sender, EventArgs e)
    {
        // Redraw block and line images.
        DefineBlockGeometry();
        // Rebuilds the outline and the contacts from the block view's current size and connection
        // points.
        DefineConnectionGeometry();
    }

    private void OnSequenceNumberChanged(object sender, NewSequenceNumberEventArgs e)
    {
        sequenceTextBlock.Text = e.SequenceNumber.ToString();
    }

    private void OnMoved(object sender, PointEventArgs eventArguments)
    {
        // Follows the block view's new position on the parent canvas.
        SetValue(Canvas.LeftProperty, eventArguments.Position.X);
        SetValue(Canvas.TopProperty, eventArguments.Position.Y);
    }

    private void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs eventArguments)
    {
        selectionRectangle.Opacity = eventArguments.IsSelected ? SelectionOpacity : 0.0;
    }

    private void OnPropertyValueChanged(IBlockView block, IPropertyView property)
    {
    }

    private void OnNameChanged(object? sender, EventArgs e)
    {
    }
}
