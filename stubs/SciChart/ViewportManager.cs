// Stand-in for SciChart's DefaultViewportManager (SciChart.Charting.ViewportManagers): decides the axes' ranges on each pass of its surface.
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace SciChart.Charting.ViewportManagers;

/// <summary>
/// By default an axis with AutoRange.Always follows its data and any other keeps its range.
/// While updates are suspended no pass runs; the last resume asks the surface for one.
/// </summary>
public class DefaultViewportManager
{
    private ISciChartSurface? _surface;
    private int _suspended;

    public virtual void AttachSciChartSurface(ISciChartSurface? scs) => _surface = scs;

    public virtual void DetachSciChartSurface() => _surface = null;

    public IDisposable SuspendUpdates()
    {
        Interlocked.Increment(ref _suspended);
        return new Resume(this);
    }

    public void ZoomExtentsX()
    {
        if (_surface?.XAxis is { } xAxis) xAxis.VisibleRange = xAxis.GetMaximumRange();
        InvalidateSurface();
    }

    public void ZoomExtentsY()
    {
        foreach (var yAxis in _surface?.YAxes.ToArray() ?? []) yAxis.VisibleRange = yAxis.GetMaximumRange();
        InvalidateSurface();
    }

    protected virtual IRange OnCalculateNewXRange(IAxis xAxis) => RangeByAutoRange(xAxis);

    protected virtual IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo) => RangeByAutoRange(yAxis);

    internal IRange CalculateNewXRange(IAxis xAxis) => OnCalculateNewXRange(xAxis);

    internal IRange CalculateNewYRange(IAxis yAxis) => OnCalculateNewYRange(yAxis, new RenderPassInfo());

    internal static IRange RangeByAutoRange(IAxis axis) =>
        axis.AutoRange == AutoRange.Always ? axis.GetMaximumRange() : axis.VisibleRange;

    private void InvalidateSurface()
    {
        if (Volatile.Read(ref _suspended) == 0) _surface?.InvalidateElement();
    }

    private sealed class Resume(DefaultViewportManager manager) : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0 && Interlocked.Decrement(ref manager._suspended) == 0)
                manager._surface?.InvalidateElement();
        }
    }
}
