// Stand-in for SciChart's annotation, modifier and point-marker types and its MVVM bindings: elements and settings that hold values and draw nothing of their own.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum AnnotationCoordinateMode
    {
        Absolute,
        Relative
    }

    public enum LabelPlacement
    {
        Top
    }

    public enum AnnotationCanvas
    {
        AboveAll
    }

    /// <summary>A vertical line at X1; it holds its settings and draws nothing of its own.</summary>
    public class VerticalLineAnnotation : Control
    {
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register(nameof(X1), typeof(IComparable), typeof(VerticalLineAnnotation), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowLabelProperty =
            DependencyProperty.Register(nameof(ShowLabel), typeof(bool), typeof(VerticalLineAnnotation), new PropertyMetadata(false));

        public static readonly DependencyProperty LabelPlacementProperty =
            DependencyProperty.Register(nameof(LabelPlacement), typeof(LabelPlacement), typeof(VerticalLineAnnotation), new PropertyMetadata(LabelPlacement.Top));

        public static readonly DependencyProperty CoordinateModeProperty =
            DependencyProperty.Register(nameof(CoordinateMode), typeof(AnnotationCoordinateMode), typeof(VerticalLineAnnotation), new PropertyMetadata(AnnotationCoordinateMode.Absolute));

        public IComparable? X1 { get => (IComparable?)GetValue(X1Property); set => SetValue(X1Property, value); }
        public bool ShowLabel { get => (bool)GetValue(ShowLabelProperty); set => SetValue(ShowLabelProperty, value); }
        public LabelPlacement LabelPlacement { get => (LabelPlacement)GetValue(LabelPlacementProperty); set => SetValue(LabelPlacementProperty, value); }
        public AnnotationCoordinateMode CoordinateMode { get => (AnnotationCoordinateMode)GetValue(CoordinateModeProperty); set => SetValue(CoordinateModeProperty, value); }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public enum ShowTooltipOptions
    {
        MouseLeftButtonDown,
        Never
    }

    /// <summary>Holds its slice lines and when their tooltips show.</summary>
    public class VerticalSliceModifier : FrameworkElement
    {
        public static readonly DependencyProperty ShowTooltipOnProperty =
            DependencyProperty.Register(nameof(ShowTooltipOn), typeof(ShowTooltipOptions), typeof(VerticalSliceModifier), new PropertyMetadata(ShowTooltipOptions.MouseLeftButtonDown));

        public ShowTooltipOptions ShowTooltipOn { get => (ShowTooltipOptions)GetValue(ShowTooltipOnProperty); set => SetValue(ShowTooltipOnProperty, value); }

        public ObservableCollection<VerticalLineAnnotation> VerticalLines { get; } = [];
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public interface IPointMarker;

    public class EllipsePointMarker : IPointMarker
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public Color Stroke { get; set; }
    }
}

namespace SciChart.Charting
{
    /// <summary>Binds a surface's series to a collection of series view models.</summary>
    public class SeriesBinding : Binding
    {
        public SeriesBinding(string path) : base(path)
        {
        }
    }

    /// <summary>Binds a surface's annotations to a collection of annotation view models.</summary>
    public class AnnotationsBinding : Binding
    {
        public AnnotationsBinding(string path) : base(path)
        {
        }
    }

    /// <summary>Binds a surface's Y axes to a collection of axis view models, which then act as its axes.</summary>
    public class AxesBinding : Binding
    {
        public AxesBinding(string path) : base(path)
        {
            Converter = new AxesConverter();
        }

        /// <summary>Gives an axis collection that follows the source collection's changes.</summary>
        private sealed class AxesConverter : IValueConverter
        {
            public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            {
                if (value is not System.Collections.IEnumerable source) return null;
                var axes = new AxisCollection();
                void Refill()
                {
                    axes.Clear();
                    foreach (var axis in source.OfType<IAxis>()) axes.Add(axis);
                }

                Refill();
                if (source is INotifyCollectionChanged changing) changing.CollectionChanged += (_, _) => Refill();
                return axes;
            }

            public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }
}
