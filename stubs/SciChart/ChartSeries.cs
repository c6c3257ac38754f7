// Stand-in for SciChart's MVVM chart models (SciChart.Charting.Model.ChartSeries): series, axis and annotation view models that hold their settings.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using SciChart.Data.Numerics;

namespace SciChart.Charting.Model.ChartSeries;

/// <summary>Raises PropertyChanged for each property that changes.</summary>
public abstract class ChartViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        return true;
    }
}

public interface IRenderableSeriesViewModel
{
    IDataSeries? DataSeries { get; }

    string YAxisId { get; }

    bool IsVisible { get; set; }
}

public class LineRenderableSeriesViewModel : ChartViewModelBase, IRenderableSeriesViewModel
{
    private IDataSeries? _dataSeries;
    private bool _antiAliasing = true;
    private Color? _stroke;
    private int _strokeThickness = 1;
    private string? _styleKey;
    private string _yAxisId = AxisBase.DefaultAxisId;
    private bool _isVisible = true;
    private ResamplingMode _resamplingMode;
    private bool _includeSeriesValueModifier;
    private object? _tag;
    private IPointMarker? _pointMarker;

    public IDataSeries? DataSeries { get => _dataSeries; set => Set(ref _dataSeries, value); }
    public bool AntiAliasing { get => _antiAliasing; set => Set(ref _antiAliasing, value); }
    public Color? Stroke { get => _stroke; set => Set(ref _stroke, value); }
    public int StrokeThickness { get => _strokeThickness; set => Set(ref _strokeThickness, value); }
    public string? StyleKey { get => _styleKey; set => Set(ref _styleKey, value); }
    public string YAxisId { get => _yAxisId; set => Set(ref _yAxisId, value); }
    public bool IsVisible { get => _isVisible; set => Set(ref _isVisible, value); }
    public ResamplingMode ResamplingMode { get => _resamplingMode; set => Set(ref _resamplingMode, value); }
    public bool IncludeSeriesValueModifier { get => _includeSeriesValueModifier; set => Set(ref _includeSeriesValueModifier, value); }
    public object? Tag { get => _tag; set => Set(ref _tag, value); }
    public IPointMarker? PointMarker { get => _pointMarker; set => Set(ref _pointMarker, value); }
}

public interface IAxisViewModel
{
    string Id { get; set; }

    IRange VisibleRange { get; set; }

    Brush? TickTextBrush { get; set; }

    Visibility Visibility { get; set; }
}

/// <summary>A numeric axis given as a view model; a surface uses it as the axis itself.</summary>
public class NumericAxisViewModel : ChartViewModelBase, IAxisViewModel, ISurfaceAxis
{
    private string _id = AxisBase.DefaultAxisId;
    private IRange _visibleRange = new DoubleRange(0, 10);
    private Brush? _tickTextBrush;
    private Visibility _visibility = Visibility.Visible;
    private AutoRange _autoRange;
    private string? _axisTitle;
    private DoubleRange? _growBy;
    private AxisAlignment _axisAlignment = AxisAlignment.Right;
    private bool _drawMajorGridLines = true;
    private bool _drawMinorGridLines = true;
    private bool _hasZoomPanModifier = true;
    private double _majorDelta;
    private double _minorDelta;
    private int _minorsPerMajor = 5;
    private int _maxAutoTicks = 10;
    private bool _autoTicks = true;

    public event EventHandler<VisibleRangeChangedEventArgs>? VisibleRangeChanged;

    public string Id { get => _id; set => Set(ref _id, value); }

    public IRange VisibleRange
    {
        get => _visibleRange;
        set
        {
            var old = _visibleRange;
            if (Set(ref _visibleRange, value)) VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(old, value));
        }
    }

    public Brush? TickTextBrush { get => _tickTextBrush; set => Set(ref _tickTextBrush, value); }
    public Visibility Visibility { get => _visibility; set => Set(ref _visibility, value); }
    public AutoRange AutoRange { get => _autoRange; set => Set(ref _autoRange, value); }
    public string? AxisTitle { get => _axisTitle; set => Set(ref _axisTitle, value); }
    public DoubleRange? GrowBy { get => _growBy; set => Set(ref _growBy, value); }
    public AxisAlignment AxisAlignment { get => _axisAlignment; set => Set(ref _axisAlignment, value); }
    public bool DrawMajorGridLines { get => _drawMajorGridLines; set => Set(ref _drawMajorGridLines, value); }
    public bool DrawMinorGridLines { get => _drawMinorGridLines; set => Set(ref _drawMinorGridLines, value); }
    public bool HasZoomPanModifier { get => _hasZoomPanModifier; set => Set(ref _hasZoomPanModifier, value); }
    public double MajorDelta { get => _majorDelta; set => Set(ref _majorDelta, value); }
    public double MinorDelta { get => _minorDelta; set => Set(ref _minorDelta, value); }
    public int MinorsPerMajor { get => _minorsPerMajor; set => Set(ref _minorsPerMajor, value); }
    public int MaxAutoTicks { get => _maxAutoTicks; set => Set(ref _maxAutoTicks, value); }
    public bool AutoTicks { get => _autoTicks; set => Set(ref _autoTicks, value); }

    IComparable? IAxis.MajorDelta { get => MajorDelta; set => MajorDelta = Convert.ToDouble(value); }

    IComparable? IAxis.MinorDelta { get => MinorDelta; set => MinorDelta = Convert.ToDouble(value); }

    SciChartSurface? ISurfaceAxis.ParentSurface { get; set; }

    /// <summary>The data range of this axis's series, widened by GrowBy; the visible range while there is no data.</summary>
    public IRange GetMaximumRange()
    {
        var range = ((ISurfaceAxis)this).ParentSurface?.DataRangeOf(this) ?? Ranges.Copy(VisibleRange);
        if (GrowBy is null || range is not DoubleRange doubleRange) return range;
        var span = doubleRange.Max - doubleRange.Min;
        return new DoubleRange(doubleRange.Min - span * GrowBy.Min, doubleRange.Max + span * GrowBy.Max);
    }
}

public interface IAnnotationViewModel
{
    bool IsSelected { get; set; }

    string YAxisId { get; set; }

    bool IsHidden { get; set; }
}

/// <summary>What every annotation view model holds: its place, its axis and its drag events.</summary>
public abstract class AnnotationViewModelBase : ChartViewModelBase, IAnnotationViewModel
{
    private bool _isSelected;
    private string _yAxisId = AxisBase.DefaultAxisId;
    private bool _isHidden;
    private bool _isEditable;
    private IComparable? _x1;
    private IComparable? _x2;
    private IComparable? _y1;
    private IComparable? _y2;

    public event EventHandler? DragStarted;
    public event EventHandler? DragEnded;
    public event EventHandler<AnnotationDragDeltaEventArgs>? DragDelta;

    public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }
    public string YAxisId { get => _yAxisId; set => Set(ref _yAxisId, value); }
    public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }
    public bool IsEditable { get => _isEditable; set => Set(ref _isEditable, value); }
    public IComparable? X1 { get => _x1; set => Set(ref _x1, value); }
    public IComparable? X2 { get => _x2; set => Set(ref _x2, value); }
    public IComparable? Y1 { get => _y1; set => Set(ref _y1, value); }
    public IComparable? Y2 { get => _y2; set => Set(ref _y2, value); }

    /// <summary>Raised by whatever view drags the annotation.</summary>
    public void OnDragStarted() => DragStarted?.Invoke(this, EventArgs.Empty);

    public void OnDragDelta(AnnotationDragDeltaEventArgs e) => DragDelta?.Invoke(this, e);

    public void OnDragEnded() => DragEnded?.Invoke(this, EventArgs.Empty);
}

public class BoxAnnotationViewModel : AnnotationViewModelBase
{
    private AnnotationCoordinateMode _coordinateMode;
    private XyDirection _dragDirections = XyDirection.XyDirections;
    private XyDirection _resizeDirections = XyDirection.XyDirections;
    private Brush? _background;

    public AnnotationCoordinateMode CoordinateMode { get => _coordinateMode; set => Set(ref _coordinateMode, value); }
    public XyDirection DragDirections { get => _dragDirections; set => Set(ref _dragDirections, value); }
    public XyDirection ResizeDirections { get => _resizeDirections; set => Set(ref _resizeDirections, value); }
    public Brush? Background { get => _background; set => Set(ref _background, value); }
}

/// <summary>What the line annotations share: their stroke and label.</summary>
public abstract class LineAnnotationViewModelBase : AnnotationViewModelBase
{
    private bool _showLabel;
    private DoubleCollection? _strokeDashArray;
    private Color? _stroke;
    private double _strokeThickness = 1;

    public bool ShowLabel { get => _showLabel; set => Set(ref _showLabel, value); }
    public DoubleCollection? StrokeDashArray { get => _strokeDashArray; set => Set(ref _strokeDashArray, value); }
    public Color? Stroke { get => _stroke; set => Set(ref _stroke, value); }
    public double StrokeThickness { get => _strokeThickness; set => Set(ref _strokeThickness, value); }
}

public class HorizontalLineAnnotationViewModel : LineAnnotationViewModelBase
{
    private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
    private PenLineCap _strokeEndLineCap;

    public HorizontalAlignment HorizontalAlignment { get => _horizontalAlignment; set => Set(ref _horizontalAlignment, value); }
    public PenLineCap StrokeEndLineCap { get => _strokeEndLineCap; set => Set(ref _strokeEndLineCap, value); }
}

public class VerticalLineAnnotationViewModel : LineAnnotationViewModelBase
{
    private object? _labelValue;
    private double _fontSize = 12;
    private Brush? _foreground;
    private object? _tooltip;
    private LabelPlacement _labelPlacement;
    private AnnotationCanvas _annotationCanvas;

    public object? LabelValue { get => _labelValue; set => Set(ref _labelValue, value); }
    public double FontSize { get => _fontSize; set => Set(ref _fontSize, value); }
    public Brush? Foreground { get => _foreground; set => Set(ref _foreground, value); }
    public object? Tooltip { get => _tooltip; set => Set(ref _tooltip, value); }
    public LabelPlacement LabelPlacement { get => _labelPlacement; set => Set(ref _labelPlacement, value); }
    public AnnotationCanvas AnnotationCanvas { get => _annotationCanvas; set => Set(ref _annotationCanvas, value); }
}
