/*
 * Draws one net of a block diagram on a WPF canvas and turns clicks on its lines into
 * notifications back to the INetView. Update rebuilds every shape from NetView's lines, junctions
 * and value position, and it runs at construction and on each configuration change. SetHighlights
 * then sets selection opacity and the logic glow from the view's current state. Simulation events
 * show or hide the value label, and value events recolour logic nets and rewrite that label.
 * SetGlowEffect and SetText marshal onto the control's dispatcher, so the value handler's changes
 * land on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using IxviVelStudio2.Extensions;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;

namespace IxviVelStudio2.BlockDiagram.Views;

public partial class NetGraphic : UserControl
{
    private const double LogicJunctionDiameter = 6.0;
    private const double DataJunctionDiameter = 10.0;
    private const double HighlightOpacity = 0.2;
    private const double SimulationOpacity = 0.3;
    /// <summary>
    /// Selection-area widths are wider than the drawn strokes (2 for logic, 6 for data) so that a
    /// line is easy to hit with the mouse.
    /// </summary>
    private const double SelectionLogicLineThickness = 10;
    private const double SelectionDataLineThickness = 14;
    private const double SelectionOpacity = 0.2;
    private const double ValueOffsetX = 5;
    private const double ValueOffsetY = -18;
    private const double ValueWidth = 150;

    /// <summary>
    /// Off and on glows differ only in colour, taken from the LogicOffColour and LogicOnColour
    /// resources; SetGlowEffect also reuses that colour to repaint strokes and fills.
    /// </summary>
    private readonly DropShadowEffect _offGlowEffect;
    private readonly DropShadowEffect _onGlowEffect;

    /// <summary>
    /// Maps each invisible hit-test line to the line view it stands for. Mouse handlers use it to
    /// find the clicked segment, and SetHighlights uses it to show selection; Update clears and
    /// refills it.
    /// </summary>
    private readonly Dictionary<Line, ILineView> _lineSelectionAreas = [];
    /// <summary>
    /// Replaced by a new instance on every Update, so handlers always reach the label currently
    /// shown on textCanvas through this field.
    /// </summary>
    private TextBlock _valueTextBlock = new();

    public NetGraphic(INetView netView)
    {
        InitializeComponent();

        NetView = netView;

        _onGlowEffect = new DropShadowEffect
        {
            ShadowDepth = 0,
            Color = (Color)FindResource("LogicOnColour"),
            BlurRadius = 10,
            Opacity = 1
        };

        _offGlowEffect = new DropShadowEffect
        {
            ShadowDepth = 0,
            Color = (Color)FindResource("LogicOffColour"),
            BlurRadius = 10,
        };

        // Update must run before SetHighlights, because SetHighlights works on the lines Update
        // puts in the selection map.
        Update();
        SetHighlights();

        netView.ConfigurationChanged += OnConfigurationChanged;
        netView.SelectionStateChanged += OnSelectionStateChanged;
        netView.SimulationStateChanged += OnSimulationStateChanged;
        netView.ValueChanged += OnValueChanged;
    }

    public INetView NetView { get; }

    private void OnValueChanged(object? sender, ConnectorValueChangedEventArgs e)
    {
        // Glow follows the value only during simulation: ValueWithStatus.False gives the off glow,
        // and any other value gives the on glow.
        if (NetView.IsSimulationRunning && NetView.SignalType == SignalType.Logic)
            SetGlowEffect(e.NewValue == ValueWithStatus.False ? _offGlowEffect : _onGlowEffect);

        // Logic nets show "True" or "False" from AsBool, while other signal types show the value's
        // own ToString text.
        var textValue = NetView.SignalType == SignalType.Logic ? (e.NewValue.AsBool ? "True" : "False") : e.NewValue.ToString();
        SetText(_valueTextBlock, textValue);
    }

    private void OnSimulationStateChanged(object? sender, SimulationStateChangedEventArgs e)
    {
        SetHighlights();

        // When simulation starts the label shows NetView.ValueAsString straight away, so it isn't
        // blank until the next value change arrives.
        if (e.IsRunning)
        {
            _valueTextBlock.Visibility = Visibility.Visible;
            _valueTextBlock.Text = NetView.ValueAsString;
        }
        else
        {
            _valueTextBlock.Visibility = Visibility.Collapsed;
            _valueTextBlock.Text = "";
        }
    }

    private void OnSelectionStateChanged(object? sender, EventArgs e)
    {
        SetHighlights();
    }

    private void OnConfigurationChanged(object? sender, EventArgs e)
    {
        Update();
        SetHighlights();
    }

    private void Update()
    {
        // A rebuild starts from an empty canvas and map. Otherwise shapes and handlers from the
        // old layout would stay and still receive clicks.
        lineCanvas.Children.Clear();

        _lineSelectionAreas.Clear();

        foreach (var lineView in NetView.Lines)
        {
            // Selection-area lines go in first, so they sit at the bottom of the canvas. The
            // visible strokes added later have IsHitTestVisible false, so clicks pass through them
            // to these lines.
            var line = new Line
            {
                X1 = lineView.StartPosition.X,
                Y1 = lineView.StartPosition.Y,
                X2 = lineView.EndPosition.X,
                Y2 = lineView.EndPosition.Y,
                Stroke = Brushes.Black,
                StrokeThickness = NetView.SignalType == SignalType.Logic ? SelectionLogicLineThickness : SelectionDataLineThickness,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeStartLineCap = PenLineCap.Round,
                Cursor = Cursors.Hand
            };
            line.MouseLeftButtonDown += OnMouseLeftButtonDown;
            line.MouseLeftButtonUp += OnMouseLeftButtonUp;

            _lineSelectionAreas.Add(line, lineView);

            lineCanvas.Children.Add(line);
        }

        if (NetView.SignalType == SignalType.Logic)
        {
            foreach (var lineView in NetView.Lines)
            {
                var line = new Line
                {
                    X1 = lineView.StartPosition.X,
                    Y1 = lineView.StartPosition.Y,
                    X2 = lineView.EndPosition.X,
                    Y2 = lineView.EndPosition.Y,
                    Stroke = (Brush)FindResource("LogicOff"),
                    StrokeThickness = 2,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    IsHitTestVisible = false
                };
                lineCanvas.Children.Add(line);
            }
        }
        else
        {
            // Data nets draw a 6-wide black stroke under a 4-wide Numeric stroke. This leaves a
            // black edge 1 unit wide on each side of the coloured core.
            foreach (var lineView in NetView.Lines)
            {
                var line = new Line
                {
                    X1 = lineView.StartPosition.X,
                    Y1 = lineView.StartPosition.Y,
                    X2 = lineView.EndPosition.X,
                    Y2 = lineView.EndPosition.Y,
                    Stroke = Brushes.Black,
                    StrokeThickness = 6,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    IsHitTestVisible = false
                };
                lineCanvas.Children.Add(line);
            }

            foreach (var lineView in NetView.Lines)
            {
                var line = new Line
                {
                    X1 = lineView.StartPosition.X,
                    Y1 = lineView.StartPosition.Y,
                    X2 = lineView.EndPosition.X,
                    Y2 = lineView.EndPosition.Y,
                    Stroke = (Brush)FindResource("Numeric"),
                    StrokeThickness = 4,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    IsHitTestVisible = false
                };
                lineCanvas.Children.Add(line);
            }
        }

        if (NetView.SignalType == SignalType.Logic)
        {
            foreach (var joiningPoint in NetView.Junctions)
            {
                var diameter = LogicJunctionDiameter;
                var ellipse = new Ellipse
                {
                    Width = diameter,
                    Height = diameter
                };

                // The ellipse is centred on the junction by moving it back by its radius. For
                // example, a data junction at (100, 50) with diameter 10 gets Left 95 and Top 45.
                ellipse.SetValue(Canvas.TopProperty, joiningPoint.Position.Y - diameter / 2);
                ellipse.SetValue(Canvas.LeftProperty, joiningPoint.Position.X - diameter / 2);
                ellipse.Fill = (Brush)FindResource("LogicOff");
                ellipse.IsHitTestVisible = false;

                lineCanvas.Children.Add(ellipse);
            }
        }
        else
        {
            foreach (var joiningPoint in NetView.Junctions)
            {
                var diameter = DataJunctionDiameter;
                var ellipse = new Ellipse
                {
                    Width = diameter,
                    Height = diameter
                };

                ellipse.SetValue(Canvas.TopProperty, joiningPoint.Position.Y - diameter / 2);
                ellipse.SetValue(Canvas.LeftProperty, joiningPoint.Position.X - diameter / 2);

                ellipse.Stroke = Brushes.Black;
                ellipse.StrokeThickness = 1;
                ellipse.Fill = (Brush)FindResource("Numeric");
                ellipse.IsHitTestVisible = false;

                lineCanvas.Children.Add(ellipse);
            }
        }

        _valueTextBlock = new TextBlock
        {
            IsHitTestVisible = false,
            Width = ValueWidth
        };

        // Puts the label 18 units above the value position.
        _valueTextBlock.SetValue(Canvas.TopProperty, NetView.ValuePosition.Y + ValueOffsetY);
        // A flipped label is right-aligned and ends 5 units left of the point, while an unflipped
        // one starts 5 units right of it. For X = 200, flipped gives Left = 200 − 5 − 150 = 45
        // with the right edge at 195, and unflipped gives Left = 205.
        if (NetView.IsValueFlipped)
        {
            _valueTextBlock.TextAlignment = TextAlignment.Right;
            _valueTextBlock.SetValue(Canvas.LeftProperty, NetView.ValuePosition.X - ValueOffsetX - ValueWidth);
        }
        else
        {
            _valueTextBlock.TextAlignment = TextAlignment.Left;
            _valueTextBlock.SetValue(Canvas.LeftProperty, NetView.ValuePosition.X + ValueOffsetX);
        }

        textCanvas.Children.Clear();
        textCanvas.Children.Add(_valueTextBlock);
    }

    private void SetHighlights()
    {
        // Selected segments show their wide hit line at 0.2 opacity as a highlight, and unselected
        // ones go to opacity 0, which hides them while leaving them in the hit-test path.
        foreach (var line in _lineSelectionAreas.Keys)
        {
            if (_lineSelectionAreas.TryGetValue(line, out var lineView))
                line.Opacity = lineView.IsSelected ? SelectionOpacity : 0;
        }

        // Only logic nets get a glow. Outside simulation the effect is removed, and
        // SetGlowEffect's null branch restores the LogicOff colours.
        if (NetView.SignalType == SignalType.Logic)
        {
            if (NetView.IsSimulationRunning)
            {
                SetGlowEffect(NetView.Value == ValueWithStatus.False ? _offGlowEffect : _onGlowEffect);
            }
            else
            {
                SetGlowEffect(null);
            }
        }
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
        // Editing clicks are ignored during simulation, so a running net can't be selected or
        // dragged.
        if (NetView.IsSimulationRunning)
            return;

        ILineView? lineView = null;

        if (sender is Line line)
            _lineSelectionAreas.TryGetValue(line, out lineView);

        if (lineView is null)
            return;

        // A double click sends only the double-click notification and returns, so its second press
        // is not also reported as a plain press.
        if (eventArguments.ClickCount == 2)
        {
            // Positions are taken relative to mainCanvas, so the view gets diagram coordinates and
            // not coordinates local to the clicked line.
            NetView.NotifyMouseDoubleClicked(lineView, eventArguments.GetPosition(mainCanvas).GetPosition());
            return;
        }

        NetView.NotifyMouseLeftButtonPressed(lineView, eventArguments.GetPosition(mainCanvas).GetPosition());
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
    {
        if (NetView.IsSimulationRunning)
            return;

        // The release is forwarded only for lines found in the current selection map.
        if (sender is Line line)
        {
            if (_lineSelectionAreas.TryGetValue(line, out var lineView))
                NetView.NotifyMouseLeftButtonReleased(lineView, eventArguments.GetPosition(mainCanvas).GetPosition());
        }
    }

    private void SetGlowEffect(Effect? effect)
    {
        // Invoke runs synchronously on the canvas's dispatcher, so this can be called from the
        // value-change event whatever thread raises it.
        lineCanvas.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
            lineCanvas.Effect = effect;

            // Every Line and Ellipse child is recoloured, the selection-area lines included,
            // because they are Line children too. A DropShadowEffect lends its colour, and null or
            // any other effect gives back the LogicOff brush.
            foreach (var child in lineCanvas.Children)
            {
                switch (child)
                {
                    case Line line:
                        if (effect is DropShadowEffect d)
                            line.Stroke = new SolidColorBrush(d.Color);
                        else
                            line.Stroke = (Brush)FindResource("LogicOff");
                        break;
                    case Ellipse ellipse:
                        if (effect is DropShadowEffect de)
                            ellipse.Fill = new SolidColorBrush(de.Color);
                        else
                            ellipse.Fill = (Brush)FindResource("LogicOff");
                        break;
                }
            }
        }));
    }

    private void SetText(TextBlock textBlock, string text)
    {
        // Marshals the text assignment to the text block's dispatcher in the same way as
        // SetGlowEffect.
        textBlock.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() => textBlock.Text = text));
    }
}
