using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace IxviVelStudio2.BlockDiagram.Views;

public partial class SymbolGraphic
{
    /// <summary>
    /// Describes the symbol's lines, circles and labels; it is never replaced after construction.
    /// </summary>
    private readonly SymbolGeometry _symbol;
    private readonly SolidColorBrush _lineBrush = Brushes.Black;
    private readonly double _lineBrushWidth = 2;
    /// <summary>
    /// Holds one value per label, matched by index with _symbol.Labels, so the two lists must stay
    /// the same length.
    /// </summary>
    private readonly List<string> _propertyValues = [];

    public SymbolGraphic(SymbolGeometry symbol)
    {
        InitializeComponent();
        _symbol = symbol;

        // Seeds every label with "0" so that indexing by label position never runs past the end,
        // even for static labels.
        foreach (var unused in symbol.Labels)
        {
            //Match each property with the value
            _propertyValues.Add("0");
        }

        // Runs before layout, when ActualWidth and ActualHeight are still 0, so the first drawing
        // is centred on the canvas origin.
        CreateGraphics();
    }

    /// <summary>
    /// Updates only the first label whose Property matches; an unknown name changes no value, but
    /// the symbol is still redrawn.
    /// </summary>
    public void UpdatePropertyValue(string propertyName, string propertyValue)
    {
        // The property name must have a match
        for (var i = 0; i < _symbol.Labels.Count; i++)
        {
            if (_symbol.Labels[i].Property == propertyName)
            {
                _propertyValues[i] = propertyValue;
                break;
            }
        }

        // Clears first because CreateGraphics only adds children; without this each update would
        // stack a duplicate drawing.
        symbolCanvas.Children.Clear();
        CreateGraphics();
    }

    /// <summary>
    /// Draws lines, then circles, then labels, so text lands on top of the shapes.
    /// </summary>
    private void CreateGraphics()
    {
        //Create each line
        var lines = _symbol.Lines.Select(CreateLine);
        foreach (var line in lines)
        {
            symbolCanvas.Children.Add(line);
        }

        //Create each circle
        var circles = _symbol.Circles.Select(CreateCircle);
        foreach (var circle in circles)
        {
            symbolCanvas.Children.Add(circle);
        }

        //Create each label
        for (var i = 0; i < _symbol.Labels.Count; i++)
        {
            var textBlock = CreateTextBlock(i);
            symbolCanvas.Children.Add(textBlock);
        }
    }

    /// <summary>
    /// Static labels have an empty Property and show only their Text; property labels show the
    /// value followed by Text, e.g. "50" and "Hz" give "50Hz".
    /// </summary>
    private TextBlock CreateTextBlock(int index)
    {
        var textBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = _symbol.Labels[index].FontSize,
            FontWeight = FontWeights.Bold
        };

        if (_symbol.Labels[index].Property != "")
        {
            //this is a property of the drive
            textBlock.Text = _propertyValues[index] + _symbol.Labels[index].Text;
        }
        else
        {
            //this is a static label
            textBlock.Text = _symbol.Labels[index].Text;
        }

        //note: the following has to be done AFTER setting the Text.

        //we measure the actual size of the text (required to centre the text)
        textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        //set the centre point of the textblock from the fixed x, y point available in the definition
        textBlock.SetValue(Canvas.LeftProperty,
                           TransformX(_symbol.Labels[index].CentreX) - (textBlock.DesiredSize.Width / 2));
        // Negative offsets centre the box on the point, e.g. a 40 by 16 text at (100, 50) is
        // placed at (80, 42).
        textBlock.SetValue(Canvas.TopProperty,
                           TransformY(_symbol.Labels[index].CentreY) - (textBlock.DesiredSize.Height / 2));

        //prevent the textblock from interacting with the mouse so the canvas click handler is always called (not the textblock)
        textBlock.IsHitTestVisible = false;

        return textBlock;
    }

    private Ellipse CreateCircle(CircleGeometry circleGeometry)
    {
        // Canvas places an ellipse by its top-left corner, so the centre is shifted back by the
        // radius on both axes.
        var diameter = circleGeometry.Radius * 2;

        var ellipse = new Ellipse
        {
            Width = diameter,
            Height = diameter,
            Stroke = _lineBrush,
            StrokeThickness = _lineBrushWidth,
        };

        ellipse.SetValue(Canvas.LeftProperty, TransformX(circleGeometry.CentreX) - circleGeometry.Radius);
        ellipse.SetValue(Canvas.TopProperty, TransformY(circleGeometry.CentreY) - circleGeometry.Radius);
        ellipse.IsHitTestVisible = false;

        return ellipse;
    }

    private Line CreateLine(LineGeometry lineGeometry)
    {
        var line = new Line
        {
            X1 = TransformX(lineGeometry.StartX), Y1 = TransformY(lineGeometry.StartY),
            X2 = TransformX(lineGeometry.EndX), Y2 = TransformY(lineGeometry.EndY),
            Stroke = _lineBrush
        };

        // A 1,1 dash array is scaled by StrokeThickness, giving 2-unit dashes and 2-unit gaps.
        if (lineGeometry.Style == LineGeometry.LineStyle.Dashed)
        {
            var dashedStrokeArray = new DoubleCollection
            {
                1,
                1
            };

            line.StrokeDashArray = dashedStrokeArray;
        }

        line.StrokeThickness = _lineBrushWidth;
        // Square caps extend each end by half the thickness so that joining lines meet without
        // gaps at corners.
        line.StrokeEndLineCap = PenLineCap.Square;
        line.StrokeStartLineCap = PenLineCap.Square;
        line.IsHitTestVisible = false;

        return line;
    }

    // We want to align the symbol to the centre of the canvas
    private double TransformX(double x)
    {
        // Moves the origin to the canvas centre, e.g. x = 10 on a 200-wide canvas gives 110.
        return (symbolCanvas.ActualWidth / 2) + x;
    }

    // We want to align the symbol to the centre of the canvas
    private double TransformY(double y)
    {
        // Subtracts y so that positive y points up, e.g. y = 10 on a 100-high canvas gives 40.
        return (symbolCanvas.ActualHeight / 2) - y;
    }
}
