// Stand-in for SciChart's axes (SciChart.Charting.Visuals.Axes): axes that hold their visible range and measure the data range of their series.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// Only Auto and Always exist in this stub; SciChart's AutoRange also has Once and Never.
    /// </summary>
    public enum AutoRange
    {
        Auto,
        Always
    }

    /// <summary>
    /// Only Left and Right exist in this stub; SciChart's AxisAlignment also has Top and Bottom.
    /// </summary>
    public enum AxisAlignment
    {
        Left,
        Right
    }

    public interface IAxis
    {
        string Id { get; set; }

        IRange VisibleRange { get; set; }

        AutoRange AutoRange { get; }

        IComparable? MajorDelta { get; set; }

        IComparable? MinorDelta { get; set; }

        bool AutoTicks { get; set; }

        /// <summary>The range of the data this axis shows; the visible range while there is none.</summary>
        IRange GetMaximumRange();
    }

    /// <summary>An axis that knows the surface it is on, so it can measure that surface's series.</summary>
    internal interface ISurfaceAxis : IAxis
    {
        SciChartSurface? ParentSurface { get; set; }
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
        public IAxis? GetAxisById(string id) => this.FirstOrDefault(axis => axis.Id == id);
    }

    /// <summary>An axis element; it draws nothing of its own.</summary>
    public abstract class AxisBase : Control, ISurfaceAxis
    {
        public const string DefaultAxisId = "DefaultAxisId";

        public static readonly DependencyProperty IdProperty = Register(nameof(Id), DefaultAxisId);
        public static readonly DependencyProperty VisibleRangeProperty = Register<IRange?>(nameof(VisibleRange), null);
        public static readonly DependencyProperty AutoRangeProperty = Register(nameof(AutoRange), AutoRange.Auto);
        public static readonly DependencyProperty AxisTitleProperty = Register<string?>(nameof(AxisTitle), null);
        public static readonly DependencyProperty LabelProviderProperty = Register<LabelProviderBase?>(nameof(LabelProvider), null);

        protected AxisBase(IRange visibleRange)
        {
            VisibleRange = visibleRange;
        }

        public string Id { get => (string)GetValue(IdProperty); set => SetValue(IdProperty, value); }
        public IRange VisibleRange { get => (IRange)GetValue(VisibleRangeProperty); set => SetValue(VisibleRangeProperty, value); }
        public AutoRange AutoRange { get => (AutoRange)GetValue(AutoRangeProperty); set => SetValue(AutoRangeProperty, value); }
        public string? AxisTitle { get => (string?)GetValue(AxisTitleProperty); set => SetValue(AxisTitleProperty, value); }
        public LabelProviderBase? LabelProvider { get => (LabelProviderBase?)GetValue(LabelProviderProperty); set => SetValue(LabelProviderProperty, value); }
        public IComparable? MajorDelta { get; set; }
        public IComparable? MinorDelta { get; set; }
        public bool AutoTicks { get; set; } = true;

        SciChartSurface? ISurfaceAxis.ParentSurface { get; set; }

        public IRange GetMaximumRange() => ((ISurfaceAxis)this).ParentSurface?.DataRangeOf(this) ?? Ranges.Copy(VisibleRange);

        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(AxisBase), new PropertyMetadata(defaultValue));
    }

    public class TimeSpanAxis : AxisBase
    {
        public TimeSpanAxis() : base(new TimeSpanRange(TimeSpan.Zero, TimeSpan.FromSeconds(10)))
        {
        }
    }

    public class NumericAxis : AxisBase
    {
        public NumericAxis() : base(new DoubleRange(0, 10))
        {
        }
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>Turns axis values into label text.</summary>
    public class LabelProviderBase
    {
        /// <summary>
        /// Formats any value with ToString and can be created as is, while in SciChart
        /// LabelProviderBase is abstract and the formatting comes from its derived providers.
        /// </summary>
        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString() ?? string.Empty;

        public virtual string FormatCursorLabel(IComparable dataValue) => FormatLabel(dataValue);
    }
}

namespace SciChart.Charting.Visuals.Events
{
    public class VisibleRangeChangedEventArgs(IRange? oldVisibleRange, IRange newVisibleRange) : EventArgs
    {
        public IRange? OldVisibleRange { get; } = oldVisibleRange;

        public IRange NewVisibleRange { get; } = newVisibleRange;
    }

    public class AnnotationDragDeltaEventArgs : EventArgs;
}
