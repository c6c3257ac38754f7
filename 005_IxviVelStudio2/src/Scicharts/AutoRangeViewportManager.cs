using System;
using System.Collections.Generic;
using SciChart.Charting.Services;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.ViewportManagers;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace IxviVelStudio2.Scicharts;

/// <summary>
/// Handles auto ranging and scrolling functionality
/// </summary>
public class AutoRangeViewportManager : DefaultViewportManager
{
    /// <summary>
    /// A Dictionary of the Axis name and if it is autoscalable
    /// </summary>
    public Dictionary<string, bool> AutoScaleY { get; set; } = [];
    
    /// <summary>
    /// A Dictionary containing the custom range for the y-axis saved as a <see cref="DoubleRange"/>
    /// </summary>
    public Dictionary<string, DoubleRange> CustomYRange { get; set; } = [];

    /// <summary>
    /// Gets or sets a value indicating whether the axis should show the zero lines or not
    /// </summary>
    /// <value>
    /// A boolean value indicating if the zero line will be shown
    /// </value>
    public Dictionary<string, bool> ShowZeroLines { get; set; } = [];

    /// <summary>
    /// Gets the parent SciChartSurface where the viewport is attached.
    /// Used for viewmodel and statistics
    /// </summary>
    /// <value>
    /// The <see cref="ISciChartSurface"/>
    /// </value>
    public ISciChartSurface? ParentSurface { get; private set; }

    /// <summary>
    /// Event that is raised when the viewportManager is attached to the surface
    /// </summary>
    public event EventHandler? SurfaceAttached;

    /// <summary>
    /// Gets the current x-axis range as a <see cref="TimeSpanRange"/> 
    /// </summary>
    /// <value>
    /// The <see cref="TimeSpanRange"/>
    /// </value>
    public TimeSpanRange? CurrentRange { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the x-axis should be autoscaled
    /// </summary>
    /// <value>
    /// A boolean value indicating if the x-axis gets autoscalled
    /// </value>
    public bool AutoScaleX { get; set; } = false;

    /// <summary>
    /// Used for setting the Scrolling time and for updating the ViewModel
    /// </summary>
    /// <value>
    /// The scrolling time in milliseconds
    /// </value>
    public int ScrollingTime { get; set; }

    /// <summary>
    /// Triggers the AttachedSurface event
    /// </summary>
    /// <param name="scs">
    /// The SciChartSurface
    /// </param>
    public override void AttachSciChartSurface(ISciChartSurface? scs)
    {
        base.AttachSciChartSurface(scs);

        // Set before SurfaceAttached is raised so handlers can read the new surface.
        ParentSurface = scs;

        // Raise the custom event
        SurfaceAttached?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reset the <see cref="ISciChartSurface"/> <see cref="ZoomState"/>
    /// </summary>
    public void ResetZoomState()
    {
        // Nothing to reset until a surface is attached.
        if (ParentSurface == null) return;

        ParentSurface.ZoomState = ZoomStates.AtExtents;
    }

    /// <summary>
    /// Resets the x-axis range. The <see cref="_calculateNewXRange"/> flag gets turned off
    /// to make sure it isn't getting updated by the <see cref="OnCalculateNewXRange"/> event
    /// </summary>
    public void ResetXRange()
    {
        // Stops OnCalculateNewXRange from recomputing while the range is written. The finally
        // block turns recalculation back on even if a setter throws.
        _calculateNewXRange = false;

        try
        {
            if (ParentSurface != null)
            {
                // The existing range object is changed in place, which collapses it to zero width
                // at zero.
                ParentSurface.XAxis.VisibleRange.Min = TimeSpan.Zero;
                ParentSurface.XAxis.VisibleRange.Max = TimeSpan.Zero;

                // If the axis range is not a TimeSpanRange, CurrentRange becomes null and no event
                // is raised.
                CurrentRange = ParentSurface.XAxis.VisibleRange as TimeSpanRange;
            }

            // With no surface attached, CurrentRange keeps its previous value and listeners get
            // that value again.
            if (CurrentRange != null)
            {
                RangeChangedAction?.Invoke(this, new RangeChangedEventArgs(CurrentRange));
            }
        }
        finally
        {
            _calculateNewXRange = true;
        }
    }

    /// <summary>
    /// Event for when the range of the x-axis is changed
    /// </summary>
    public event EventHandler<RangeChangedEventArgs>? RangeChangedAction;

    /// <summary>
    /// Calculates the new range of the y-axis based on the <see cref="AutoScaleY"/> and <see cref="CustomYRange"/> variables. 
    /// </summary>
    /// <param name="yAxis">
    /// The y-axis to change the range.
    /// </param>
    /// <param name="_"></param>
    /// <returns>
    /// The new range
    /// </returns>
    protected override IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo _)
    {
        return CalculateNewYRange(yAxis);
    }

    /// <summary>
    /// Helper function for for <see cref="OnCalculateNewYRange"/>.
    /// </summary>
    /// <param name="yAxis">
    /// The y-axis to change the range.
    /// </param>
    /// <returns>
    /// The new y-axis range.
    /// </returns>
    public IRange CalculateNewYRange(IAxis yAxis)
    {
        //Only adjust the range for Y and not for Y1,Y2, and so on
        if (!yAxis.Id.StartsWith("Y-"))
            return yAxis.VisibleRange; //return the existing Y Visible Range without any change

        // A missing entry leaves autoScaleY false, so the axis uses its custom range or the full
        // data range.
        AutoScaleY.TryGetValue(yAxis.Id, out bool autoScaleY);

        //Set AutoScale on or off based on the AutoScaleY boolean
        if (autoScaleY)
            return AutoScaleYAxis(yAxis);

        // A custom range applies only when autoscaling is off for this axis.
        if (CustomYRange.TryGetValue(yAxis.Id, out var customRange))
            return customRange;

        return yAxis.GetMaximumRange();
    }

    /// <summary>
    /// Used for the stretch Y-Axis to fit all data in the Y_Axis using getMaximumRange().
    /// Sometimes the Y-Axis represents a Zero point (such as a current in the Y Axis). 
    /// Then we have to do our own calculation for autoscaling the Y Axis based on
    /// the current Y axis Visible Range and see if it exceeds the Maximum Y range. 
    /// </summary>
    /// <param name="yAxis">
    /// The yAxis where we need to autoScale.
    /// </param>
    /// <returns> The new Y Range.
    /// If range is between <see cref="DoubleRange.Min"/> and <see cref="DoubleRange.Max"/> then it calls the
    /// <see cref="IncludeZeroInY"/> to range that includes the "Zero" value,
    /// or else returns the MaximumRange
    /// </returns>
    private IRange AutoScaleYAxis(IAxis yAxis)
    {
        // A missing entry means zero is not forced into the range.
        ShowZeroLines.TryGetValue(yAxis.Id, out var showZeroLines);
        var maximumRange = yAxis.GetMaximumRange();
        var currentVisibleRange = yAxis.VisibleRange;

        //If the Data Range is within current Y axis visible range
        if (currentVisibleRange.Max.CompareTo(maximumRange.Max) >= 0 &&
            currentVisibleRange.Min.CompareTo(maximumRange.Min) <= 0)
        {
            if (showZeroLines)
                IncludeZeroInY(currentVisibleRange);
            return currentVisibleRange;
        }

        if (showZeroLines)
            IncludeZeroInY(maximumRange);

        //IF the Data Range exceeds the current Y Visible Range
        return maximumRange;
    }

    /// <summary>
    /// Includes the 'Y' zero value if the currentVisibleRange is between Minimum and Maximum in a "DoubleRange"
    /// </summary>
    /// <param name="currentVisibleRange"> Min since it is ealier calculated to see if it was within
    /// the Min and Max range of Y axis in <see cref="AutoScaleYAxis"/>.
    /// </param>
    public void IncludeZeroInY(IRange currentVisibleRange)
    {
        // Non-double ranges are left as they are. A double range is changed in place, so the
        // caller returns the same object.
        if (currentVisibleRange is not DoubleRange doubleRange) return;

        //Makes the 'Zero' value displayed when autoScaleY = true
        //and showZeroLines = true (for current Y axis)

        // If axis with data is above zero, extend minimum to zero
        if (doubleRange.Min > 0)
        {
            doubleRange.Min = 0;
        }
        //If axis with data is below zero, extend maximum to zero
        else if (doubleRange.Max < 0)
        {
            doubleRange.Max = 0;
        }
    }

    /// <summary>
    /// Determines if the user is zooming the surface
    /// </summary>
    /// <returns>
    /// Boolean value if ZoomState = <see cref="ZoomStates.UserZooming"/>
    /// </returns>
    public bool IsUserZooming()
    {
        return ParentSurface?.ZoomState == ZoomStates.UserZooming;
    }

    /// <summary>
    /// Sets the flag <see cref="_calculateNewXRange"/> to false so that no additional calculations are done
    /// in <see cref="OnCalculateNewXRange"/> before the set is done
    /// </summary>
    /// <param name="min">
    /// The custom minimum value
    /// </param>
    /// <param name="max">
    /// The custom maximum value
    /// </param>
    public void SetCustomXRange(TimeSpan min, TimeSpan max)
    {
        // Same guard as ResetXRange. The early return below still passes through finally, so the
        // flag is always restored.
        _calculateNewXRange = false;
        try
        {
            if (ParentSurface?.XAxis is not TimeSpanAxis timeSpanAxis) return;
            timeSpanAxis.VisibleRange.Min = min;
            timeSpanAxis.VisibleRange.Max = max;
            
            CurrentRange = (TimeSpanRange)timeSpanAxis.VisibleRange;
            RangeChangedAction?.Invoke(this, new RangeChangedEventArgs(CurrentRange));

        }
        finally
        {
            _calculateNewXRange = true;
        }
    }

    /// <summary>
    /// Used to clear the AutoScaleY and the CustomYRange Dictionaries. They are needed for making new 
    /// y-axes to be able to keep the y-axes identical to the one in the surface it was copied from.
    /// </summary>
    public void ClearYAxisDictionaries()
    {
        // All three are keyed by y-axis id, so they are cleared together to keep them consistent.
        ShowZeroLines.Clear();
        AutoScaleY.Clear();
        CustomYRange.Clear();
    }

    /// <summary>
    /// Calculates the x-axes range
    /// </summary>
    /// <param name="xAxis">
    /// The x-axis
    /// </param>
    /// <returns>
    /// The new x-axis range
    /// </returns>
    protected override IRange OnCalculateNewXRange(IAxis xAxis)
    {
        // While the flag is off, the axis keeps the range that was just written to it.
        return _calculateNewXRange ? CalculateNewXRange(xAxis) : xAxis.VisibleRange;
    }

    /// <summary>
    /// Calculates the new x-axis range
    /// </summary>
    /// <param name="xAxis">
    /// The x-axis
    /// </param>
    /// <returns>
    /// The new x-axis range
    /// </returns>
    public IRange CalculateNewXRange(IAxis xAxis)
    {
        // X autoscaling takes priority over both user zoom and auto-scrolling.
        if (AutoScaleX)
        {
            return AutoScaleXAxis(xAxis);
        }

        // During a user zoom the user's range is kept, not replaced by the scrolling window.
        if (IsUserZooming())
        {
            // User manually zoomed
            var myVisibleRange = (TimeSpanRange)xAxis.VisibleRange;
            CurrentRange = myVisibleRange;
        }
        else
        {
            // Auto-scrolling logic
            var newRange = (TimeSpanRange)xAxis.GetMaximumRange();
            // The window is always ScrollingTime wide and its minimum is clamped at zero. Example:
            // with ScrollingTime 10000 and data up to 3000 ms the range is 0..10000 ms; with data
            // up to 25000 ms it is 15000..25000 ms.
            newRange.Max = TimeSpan.FromMilliseconds(Math.Max(newRange.Max.TotalMilliseconds, ScrollingTime));
            newRange.Min = TimeSpan.FromMilliseconds(Math.Max(newRange.Max.TotalMilliseconds - ScrollingTime, 0));
            CurrentRange = newRange;
        }

        // Notify about the range change
        RangeChangedAction?.Invoke(this, new RangeChangedEventArgs(CurrentRange));

        return CurrentRange;
    }

    /// <summary>
    /// Autoscales the x-axis
    /// </summary>
    /// <param name="xAxis">
    /// the x-axis
    /// </param>
    /// <returns>
    /// The new x-axis range
    /// </returns>
    private TimeSpanRange AutoScaleXAxis(IAxis xAxis)
    {
        //Used for calculating where the data axis is within x axis Max or Min viewres
        TimeSpanRange currentRange = (TimeSpanRange)xAxis.VisibleRange;
        var maximumRange = (TimeSpanRange)xAxis.GetMaximumRange();

        // True when the data extends past the visible maximum; the next line is the same check for
        // the minimum.
        var maxExceedsMaximumRange = currentRange.Max.CompareTo(maximumRange.Max) < 0;
        var minExceedsMinimumRange = currentRange.Min.CompareTo(maximumRange.Min) > 0;

        if (!(maxExceedsMaximumRange || minExceedsMinimumRange))
        {
            // A visible range below zero is replaced by a fixed 0..300 ms window.
            if (currentRange.Min < TimeSpan.Zero || currentRange.Max < TimeSpan.Zero)
            {
                CurrentRange = new TimeSpanRange(TimeSpan.Zero, TimeSpan.FromMilliseconds(300));
                RangeChangedAction?.Invoke(this, new RangeChangedEventArgs(CurrentRange));
                return CurrentRange;
            }

            //If data range is completely within the current visible range
            CurrentRange = currentRange;
            // The range is unchanged here, so no RangeChangedAction is raised.
            return CurrentRange;
        }

        else
        {
            //If the data range exceeds the current visible range. This viewResolvedRange is then used for
            //generic range axis
            CurrentRange = maximumRange;
            RangeChangedAction?.Invoke(this, new RangeChangedEventArgs(CurrentRange));
            return maximumRange;
        }
    }

    /// <summary>
    /// False only while ResetXRange or SetCustomXRange is writing the range.
    /// </summary>
    private bool _calculateNewXRange = true;
}

public class RangeChangedEventArgs(TimeSpanRange newRange) : EventArgs
{
    public TimeSpanRange? NewRange { get; } = newRange;
}
