// Stand-in for SciChart's surface (SciChart.Charting.Visuals): a plain element that holds axes, series and annotations and keeps the axes' ranges in step with the data; it draws no traces.
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals;

public enum ZoomStates
{
    AtExtents,
    UserZooming
}

/// <summary>What a range calculation is told about the pass that asks for it.</summary>
public readonly struct RenderPassInfo;

public interface ISciChartSurface
{
    IAxis? XAxis { get; }

    AxisCollection YAxes { get; }

    ZoomStates ZoomState { get; set; }

    void InvalidateElement();
}

/// <summary>There are no native libraries to load and no licence to apply here.</summary>
public static class SciChart2DInitializer
{
    /// <summary>
    /// Both arguments are ignored and the task returned has already completed, while SciChart's own
    /// initializer uses the licence and loads its native libraries before its task ends.
    /// </summary>
    public static Task LoadLibrariesAndLicenseAsync(string license, string? tempDirectory) => Task.CompletedTask;
}

/// <summary>
/// A range pass runs after <see cref="InvalidateElement"/> (and after a viewport manager's
/// suspended updates resume): the viewport manager, or each axis's AutoRange, sets the X and Y
/// visible ranges from the data of the series on the surface.
/// </summary>
public class SciChartSurface : Control, ISciChartSurface
{
    public static readonly DependencyProperty XAxisProperty = Register<IAxis?>(nameof(XAxis), null, (s, e) => s.Adopt(e.NewValue as IAxis));
    public static readonly DependencyProperty YAxesProperty = Register<AxisCollection?>(nameof(YAxes), null, (s, e) => s.OnYAxesChanged(e.OldValue as AxisCollection, e.NewValue as AxisCollection));
    public static readonly DependencyProperty RenderableSeriesProperty = Register<IEnumerable?>(nameof(RenderableSeries), null, (s, _) => s.InvalidateElement());
    public static readonly DependencyProperty AnnotationsProperty = Register<IList?>(nameof(Annotations), null, null);
    public static readonly DependencyProperty ChartModifierProperty = Register<object?>(nameof(ChartModifier), null, null);
    public static readonly DependencyProperty ViewportManagerProperty = Register<DefaultViewportManager?>(nameof(ViewportManager), null, (s, e) => s.OnViewportManagerChanged(e.OldValue as DefaultViewportManager, e.NewValue as DefaultViewportManager));

    private int _passQueued;

    public SciChartSurface()
    {
        YAxes = new AxisCollection();
        Annotations = new List<object>();
        Loaded += (_, _) => InvalidateElement();
    }

    public IAxis? XAxis { get => (IAxis?)GetValue(XAxisProperty); set => SetValue(XAxisProperty, value); }
    public AxisCollection YAxes { get => (AxisCollection)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
    public IEnumerable? RenderableSeries { get => (IEnumerable?)GetValue(RenderableSeriesProperty); set => SetValue(RenderableSeriesProperty, value); }
    public IList? Annotations { get => (IList?)GetValue(AnnotationsProperty); set => SetValue(AnnotationsProperty, value); }
    public object? ChartModifier { get => GetValue(ChartModifierProperty); set => SetValue(ChartModifierProperty, value); }
    public DefaultViewportManager? ViewportManager { get => (DefaultViewportManager?)GetValue(ViewportManagerProperty); set => SetValue(ViewportManagerProperty, value); }

    public ZoomStates ZoomState { get; set; } = ZoomStates.AtExtents;

    /// <summary>Queues one range pass on the surface's thread; calls from any thread are merged.</summary>
    public void InvalidateElement()
    {
        if (Interlocked.Exchange(ref _passQueued, 1) == 1) return;
        Dispatcher.BeginInvoke(DispatcherPriority.Render, RangePass);
    }

    /// <summary>Sets every axis to the full range of its data.</summary>
    public void ZoomExtents()
    {
        ZoomState = ZoomStates.AtExtents;
        if (XAxis is { } xAxis) SetRange(xAxis, xAxis.GetMaximumRange());
        foreach (var yAxis in YAxes) SetRange(yAxis, yAxis.GetMaximumRange());
    }

    public BitmapSource ExportToBitmapSource()
    {
        // The image is the plain WPF rendering of this control at 96 DPI, sized to its actual size
        // with at least one pixel each way, so it holds none of the traces SciChart itself would
        // draw.
        var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(this);
        return bitmap;
    }

    /// <summary>
    /// withXamlRenderSurface is ignored here: the image always comes from ExportToBitmapSource, and
    /// the stream is rewound to its start so a caller can read it at once.
    /// </summary>
    public Stream ExportToStream(ExportType exportType, bool withXamlRenderSurface)
    {
        BitmapEncoder encoder = exportType == ExportType.Bmp ? new BmpBitmapEncoder() : new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(ExportToBitmapSource()));
        var stream = new MemoryStream();
        encoder.Save(stream);
        stream.Position = 0;
        return stream;
    }

    public void ExportToFile(string fileName, ExportType exportType, bool withXamlRenderSurface = false)
    {
        using var image = ExportToStream(exportType, withXamlRenderSurface);
        using var file = File.Create(fileName);
        image.CopyTo(file);
    }

    /// <summary>The range spanned by the data of the series drawn against the axis, or null while there is none.</summary>
    internal IRange? DataRangeOf(IAxis axis)
    {
        var isXAxis = ReferenceEquals(axis, XAxis);
        IRange? result = null;
        foreach (var series in RenderableSeries?.OfType<IRenderableSeriesViewModel>() ?? [])
        {
            if (!isXAxis && series.YAxisId != axis.Id) continue;
            var range = isXAxis ? series.DataSeries?.XRange : series.DataSeries?.YRange;
            if (range is not null) result = result is null ? range : Ranges.Union(result, range);
        }

        return result;
    }

    private void RangePass()
    {
        Interlocked.Exchange(ref _passQueued, 0);
        var manager = ViewportManager;
        if (XAxis is { } xAxis) SetRange(xAxis, manager is null ? DefaultViewportManager.RangeByAutoRange(xAxis) : manager.CalculateNewXRange(xAxis));
        foreach (var yAxis in YAxes.ToArray())
            SetRange(yAxis, manager is null ? DefaultViewportManager.RangeByAutoRange(yAxis) : manager.CalculateNewYRange(yAxis));
        InvalidateVisual();
    }

    private static void SetRange(IAxis axis, IRange range)
    {
        if (!ReferenceEquals(axis.VisibleRange, range) && !Ranges.SameValues(axis.VisibleRange, range))
            axis.VisibleRange = range;
    }

    private void Adopt(IAxis? axis)
    {
        if (axis is ISurfaceAxis surfaceAxis) surfaceAxis.ParentSurface = this;
        InvalidateElement();
    }

    private void OnYAxesChanged(AxisCollection? oldAxes, AxisCollection? newAxes)
    {
        if (oldAxes is not null) oldAxes.CollectionChanged -= YAxes_CollectionChanged;
        if (newAxes is null) return;
        newAxes.CollectionChanged += YAxes_CollectionChanged;
        foreach (var axis in newAxes) Adopt(axis);
    }

    private void YAxes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var axis in e.NewItems?.OfType<IAxis>() ?? []) Adopt(axis);
    }

    private void OnViewportManagerChanged(DefaultViewportManager? oldManager, DefaultViewportManager? newManager)
    {
        oldManager?.DetachSciChartSurface();
        newManager?.AttachSciChartSurface(this);
        InvalidateElement();
    }

    private static DependencyProperty Register<T>(string name, T defaultValue, Action<SciChartSurface, DependencyPropertyChangedEventArgs>? changed) =>
        DependencyProperty.Register(name, typeof(T), typeof(SciChartSurface),
            new PropertyMetadata(defaultValue, changed is null ? null : (d, e) => changed((SciChartSurface)d, e)));
}
