/*
 * Builds and maintains the view models for a time-based scope chart. It holds one data series, one
 * line series, one Y axis (or a shared one) and one draggable zero line per scope channel, and
 * appends incoming scope data after converting it with each channel's GetTrueValue. ChartData,
 * keyed by ChannelTag, is the shared state: channel setup fills it in insertion order, and the
 * data path relies on that same order to line up value arrays with series. Channel model property
 * changes flow back into axes, series and the viewport manager's per-axis dictionaries, and a
 * relative-coordinate cursor box is mapped to times through the viewport's current X range.
 * ConfigureSciCharts resets everything before adding channels, trip markers and CSV export work
 * beside the chart, and Release resets and then detaches the surface.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CsvHelper;
using CsvHelper.Configuration;
using BelsaBex.Collections;
using BelsaBex.Communications.Scope;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Messages;
using BelsaBex.Ots.IxviVel.UserFiles.OTP;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Models;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.ViewModels;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using AutoRange = SciChart.Charting.Visuals.Axes.AutoRange;
using AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment;

namespace IxviVelStudio2.Scicharts;

// This class encapsulates all the SciChart functionality of the Scope tab. This is intentional - we may want to replace
// SciCharts with something else in the future and this makes it easier to do so. All SciChart specific code should be
// in this class!
public partial class ScichartsManager : ObservableObject
{
    /// <summary>
    /// The cursor box annotation, placed in relative coordinates, so X1 and X2 are fractions of the
    /// visible width and Y1 = 0 to Y2 = 1 spans the full height; its two X edges are the two time
    /// cursors.
    /// </summary>
    private readonly BoxAnnotationViewModel _cursorbox;
    private readonly IDispatcherService _dispatcherService;
    private readonly IMessageService _messageService;
    /// <summary>
    /// True only between the box's DragStarted and DragEnded events; it stops DragDelta handling
    /// outside a drag and stops the relative-cursor change handlers from writing back into the box
    /// while the user is resizing it.
    /// </summary>
    private bool _isCursorBoxBeingDragged;
    private readonly object _lockObject = new();

    /// <summary>
    /// Each channel's zero line; on one shared Y axis all the lines have the same axis id.
    /// </summary>
    private readonly Dictionary<ScopeTraceModel, HorizontalLineAnnotationViewModel> _zeroLines = new();

    /// <summary>
    /// A fixed palette of twenty colours, exposed publicly; no code in this class reads it.
    /// </summary>
    public readonly Brush[] PresetBrushes =
    {
        System.Windows.Media.Brushes.Red,
        System.Windows.Media.Brushes.LimeGreen,
        System.Windows.Media.Brushes.Gold,
        System.Windows.Media.Brushes.DodgerBlue,
        System.Windows.Media.Brushes.DeepPink,
        System.Windows.Media.Brushes.Brown,
        System.Windows.Media.Brushes.BlueViolet,
        System.Windows.Media.Brushes.Magenta,
        System.Windows.Media.Brushes.Chocolate,
        System.Windows.Media.Brushes.Olive,
        System.Windows.Media.Brushes.White,
        System.Windows.Media.Brushes.Yellow,
        System.Windows.Media.Brushes.Green,
        System.Windows.Media.Brushes.Orange,
        System.Windows.Media.Brushes.Orchid,
        System.Windows.Media.Brushes.Purple,
        System.Windows.Media.Brushes.Khaki,
        System.Windows.Media.Brushes.SkyBlue,
        System.Windows.Media.Brushes.SlateGray,
        System.Windows.Media.Brushes.BurlyWood
    };

    /// <summary>
    /// The absolute time under the cursor box's X1 edge, recomputed from Cursor1X1Relative; each
    /// change also raises change notification for the two cursor label strings.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CursorDifference))] [NotifyPropertyChangedFor(nameof(Cursor2Label))]
    private TimeSpan _cursor1X1 = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Fraction of the visible X range, from 0 to 1, where the first cursor sits; 0.9 places it
    /// near the right edge at start.
    /// </summary>
    [ObservableProperty]
    private double _cursor1X1Relative = 0.9;

    /// <summary>
    /// The absolute time under the box's X2 edge, recomputed from Cursor2X1Relative.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CursorDifference))] [NotifyPropertyChangedFor(nameof(Cursor2Label))]
    private TimeSpan _cursor2X1 = TimeSpan.FromSeconds(4);

    [ObservableProperty]
    private double _cursor2X1Relative = 0.1;

    /// <summary>
    /// Set true once any data is appended and false on Reset; each change is broadcast through the
    /// messenger.
    /// </summary>
    [ObservableProperty]
    private bool _isDataInSeries;

    /// <summary>
    /// The Y axis id that new trip line annotations attach to; it is the dummy axis id until
    /// ConfigureSciCharts replaces it with the first axis's id.
    /// </summary>
    [ObservableProperty] private string _yAxisId = string.Empty;

    /// <summary>
    /// One data series per configured channel, keyed by its ChannelTag; channel setup uses the
    /// current Count both as the tag's Number and to build unique axis ids, so entries are only
    /// added, never removed singly.
    /// </summary>
    public Dictionary<object, IXyDataSeries<TimeSpan, double>> ChartData { get; } = new();

    public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; } = new();

    public ObservableCollection<IAxisViewModel> YAxisViewModels { get; } = new();

    public ObservableCollection<IAxisViewModel> ZoomerYAxisViewModels { get; } = new();

    public ObservableCollection<IAnnotationViewModel> Annotations { get; } = new();

    /// <summary>
    /// Every trip added to the chart with its time, kept in the order added; cleared by Reset.
    /// </summary>
    public List<Tuple<TimeSpan, Trip>> TripLog { get; } = new();

    /// <summary>
    /// Raw scope records from completed streams, converted to doubles but not scaled, held in a
    /// thread-safe circular buffer.
    /// </summary>
    public ThreadSafeCircularBuffer<ScopeDataRecord> ScopeDataRecords { get; } = new(3660000);

    public ScichartsManager(AutoRangeViewportManager viewportManager, IMessageService messageService, IDispatcherService dispatcherService)
    {
        // The constructor wires the range-changed handler first so cursor times follow every later
        // X range change, then adds the dummy axis so a "Y-0" axis exists before any channel is
        // configured, and finally creates the cursor box from the default relative positions.
        _messageService = messageService;
        _dispatcherService = dispatcherService;
        ViewportManager = viewportManager;
        ViewportManager.RangeChangedAction += ViewportManager_RangeChangedAction;

        AddDummyAxis();

        _cursorbox = new BoxAnnotationViewModel
        {
            CoordinateMode = AnnotationCoordinateMode.Relative,
            X1 = Cursor1X1Relative,
            Y1 = 0,
            X2 = Cursor2X1Relative,
            Y2 = 1,
            IsEditable = true,
            DragDirections = XyDirection.None,
            ResizeDirections = XyDirection.XyDirections,
            Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#18d8b364"))
        };
        // The three drag handlers work together: start and end toggle the drag flag, and delta
        // clamps the box and updates the relative cursors only while the flag is set.
        _cursorbox.DragStarted += Cursorbox_DragStarted;
        _cursorbox.DragEnded += Cursorbox_DragEnded;
        _cursorbox.DragDelta += Cursorbox_DragDelta;

        Annotations.Add(_cursorbox);
    }

    /// <summary>
    /// Loads the SciChart native libraries and license from a Base64-encoded key. When the GPU is
    /// blacklisted nothing is loaded and only a critical log entry is written. Because of
    /// ConfigureAwait(false), the final log line may run on a thread-pool thread.
    /// </summary>
    internal static async Task LoadApi(string key)
    {
        Log.LogTrace("Setting up SciCharts");
        if (VisualXcceleratorEngine.IsGpuBlacklisted)
        {
            Log.LogCritical("GPU is black listed by SciCharts");
        }
        else
        {
            Log.LogTrace("Loading libs");
            // SciCharts isn't build with ConfigureAwait(false)
            await SciChart2DInitializer.LoadLibrariesAndLicenseAsync(LoadKey(key), null).ConfigureAwait(false);
        }

        Log.LogTrace("Finished setting up SciCharts");
    }

    /// <summary>
    /// Turns the Base64 input into bytes and reads them back as UTF-8 text; malformed Base64 throws
    /// FormatException.
    /// </summary>
    private static string LoadKey(string key)
    {
        var decoded = Convert.FromBase64String(key);
        return System.Text.Encoding.UTF8.GetString(decoded);
    }

    /// <summary>
    /// Text for the first cursor: its time, a newline, then Δ and the difference Cursor1X1 minus
    /// Cursor2X1. With the defaults of 5 s and 4 s the difference is 1 s; if cursor 2 is the later
    /// one, the difference is negative.
    /// </summary>
    public string CursorDifference
    {
        get
        {
            var difference = Cursor1X1.Subtract(Cursor2X1);
            return Cursor1X1.GetTimeString() + "\nΔ " + difference.GetTimeString();
        }
    }

    public string Cursor2Label => Cursor2X1.GetTimeString();

    public AutoRangeViewportManager ViewportManager { get; }

    /// <summary>
    /// Reads the surface X axis major tick spacing, or TimeSpan.Zero when no surface is attached or
    /// the delta isn't a TimeSpan. Writing it is ignored when no surface is attached.
    /// </summary>
    private TimeSpan XMajorDelta
    {
        get => ViewportManager.ParentSurface?.XAxis.MajorDelta is TimeSpan closestTimeDelta
            ? closestTimeDelta
            : TimeSpan.Zero;
        set
        {
            if (ViewportManager.ParentSurface is not null)
            {
                ViewportManager.ParentSurface.XAxis.MajorDelta = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as XMajorDelta, for the minor tick spacing.
    /// </summary>
    private TimeSpan XMinorDelta
    {
        get => ViewportManager.ParentSurface?.XAxis.MinorDelta is TimeSpan closestTimeMinorDelta
            ? closestTimeMinorDelta
            : TimeSpan.Zero;
        set
        {
            if (ViewportManager.ParentSurface is not null)
            {
                ViewportManager.ParentSurface.XAxis.MinorDelta = value;
            }
        }
    }

    /// <summary>
    /// Passes a fixed X range to the viewport manager; any exception it throws is caught and
    /// ignored, so the call always returns normally.
    /// </summary>
    public void SetXRange(TimeSpan min, TimeSpan max)
    {
        try
        {
            ViewportManager.SetCustomXRange(min, max);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Keeps the cursors fixed on screen rather than in time: after any X range change, each
    /// relative position is mapped again to a time in the new range.
    /// </summary>
    private void ViewportManager_RangeChangedAction(object? sender, RangeChangedEventArgs e)
    {
        Cursor1X1 = GetXValueFromRelative(Cursor1X1Relative);
        Cursor2X1 = GetXValueFromRelative(Cursor2X1Relative);
    }

    private void Cursorbox_DragStarted(object? sender, EventArgs e)
    {
        _isCursorBoxBeingDragged = true;
    }

    private void Cursorbox_DragEnded(object? sender, EventArgs e)
    {
        _isCursorBoxBeingDragged = false;
    }

    /// <summary>
    /// DragDelta can fire without an active drag; those events are ignored so programmatic moves of
    /// the box don't feed back into the cursor properties.
    /// </summary>
    private void Cursorbox_DragDelta(object sender, AnnotationDragDeltaEventArgs e)
    {
        if (!_isCursorBoxBeingDragged)
        {
            return;
        }

        var cursor1X = (double)_cursorbox.X1;
        var cursor2X = (double)_cursorbox.X2;

        HandleCursorDrag(cursor1X, cursor2X);
    }

    /// <summary>
    /// Keeps the cursor box inside the 0..1 relative range while preserving its width. If an edge
    /// leaves the range, the box is pinned to that boundary. For example, X1 = -0.1 and X2 = 0.3
    /// give a width of 0.4, so the box becomes X1 = 0 and X2 = 0.4. Only when both edges are in
    /// range are the relative cursor properties updated, which in turn recompute the cursor times.
    /// </summary>
    private void HandleCursorDrag(double cursor1X, double cursor2X)
    {
        var cursorBoxWidth = Math.Abs(cursor1X - cursor2X);

        if (cursor1X < 0)
        {
            _cursorbox.X1 = 0.0;
            _cursorbox.X2 = cursorBoxWidth;
        }
        else if (cursor1X > 1)
        {
            _cursorbox.X1 = 1.0;
            _cursorbox.X2 = 1 - cursorBoxWidth;
        }
        else if (cursor2X < 0)
        {
            _cursorbox.X1 = cursorBoxWidth;
            _cursorbox.X2 = 0.0;
        }
        else if (cursor2X > 1)
        {
            _cursorbox.X1 = 1 - cursorBoxWidth;
            _cursorbox.X2 = 1.0;
        }
        else
        {
            Cursor1X1Relative = cursor1X;
            Cursor2X1Relative = cursor2X;
        }
    }

    /// <summary>
    /// Sets the X axis major tick spacing and a minor spacing of a quarter of it, so 1 s gives 250
    /// ms minor ticks; with no surface attached both writes are ignored.
    /// </summary>
    public void UpdateXMajorDelta(TimeSpan delta)
    {
        XMajorDelta = delta;
        XMinorDelta = delta / 4;
    }

    /// <summary>
    /// Applies a Y tick spacing, with minor ticks at a quarter of it, to the axis with the given
    /// id. First throws when no axis has that id, so the id must belong to an axis already in
    /// YAxisViewModels; non-numeric axes are left alone.
    /// </summary>
    private void YMajorDelta(string yId, double value)
    {
        if (YAxisViewModels.First(y => y.Id == yId) is NumericAxisViewModel axis)
        {
            axis.MajorDelta = value;
            axis.MinorDelta = value / 4;
        }
    }

    /// <summary>
    /// Records the trip and adds a dashed red vertical line at its time, labelled with the trip's
    /// display text and with its caption as tooltip. Both are done through the dispatcher because
    /// TripLog and the bound Annotations collection are touched.
    /// </summary>
    public void AddTripToChart(TimeSpan tripTime, Trip trip)
    {
        _dispatcherService.Invoke(() =>
        {
            TripLog.Add(new Tuple<TimeSpan, Trip>(tripTime, trip));
            var line = new VerticalLineAnnotationViewModel
            {
                LabelValue = trip.Display,
                FontSize = 18,
                Stroke = System.Windows.Media.Colors.Red,
                X1 = tripTime,
                YAxisId = YAxisId,
                StrokeDashArray = new DoubleCollection { 5, 5 },
                ShowLabel = true,
                Foreground = System.Windows.Media.Brushes.White,
                Tooltip = trip.Caption,
                LabelPlacement = LabelPlacement.Top,
                StrokeThickness = 2,
                AnnotationCanvas = AnnotationCanvas.AboveAll
            };
            Annotations.Add(line);
        });
    }

    public void AddFileTripsToChart(IEnumerable<TripAnnotation> trips, IEnumerable<Trip> availableTrips)
    {
        // Materialising availableTrips once avoids enumerating the source again for every trip
        // looked up below.
        var potentialTrips = availableTrips as Trip[] ?? availableTrips.ToArray();

        // Chart updates are suspended so that adding many trip lines triggers a single redraw when
        // the block ends.
        using (ViewportManager.SuspendUpdates())
        {
            foreach (var trip in trips)
            {
                var timeToAdd = TimeSpan.FromMilliseconds(trip.TimeMs);
                // Trips are matched by Code; the first available trip with that code wins, and
                // file entries with no match are skipped silently.
                var actual = potentialTrips.FirstOrDefault(t => t.Code == trip.Code);
                if
                (
                    actual is not null
                )
                {
                    AddTripToChart(timeToAdd, actual);
                }
            }
        }
    }

    public TimeSpan GetXValueFromRelative(double relative)
    {
        var timespanRange = ViewportManager.CurrentRange;
        return XValueFromRelativeAndRange(relative, timespanRange);
    }

    /// <summary>
    /// Maps a 0..1 fraction onto a time range, truncated to whole milliseconds by the cast to long.
    /// For example, Min = 2 s, Max = 12 s and relative = 0.25 give width 10000 ms, 2500 ms added,
    /// and 4.5 s. A null range yields TimeSpan.Zero.
    /// </summary>
    public TimeSpan XValueFromRelativeAndRange(double relative, TimeSpanRange currentRange)
    {
        if (currentRange is null)
        {
            return TimeSpan.Zero;
        }

        var width = currentRange.Max - currentRange.Min;
        return currentRange.Min + TimeSpan.FromMilliseconds((double)(long)(width.TotalMilliseconds * relative));
    }

    /// <summary>
    /// Returns the last X value of the first data series, which is the latest time because series
    /// only accept data in ascending X order; with no series or an empty series it returns
    /// TimeSpan.Zero.
    /// </summary>
    public TimeSpan GetLatestTime()
    {
        if (ChartData.Values.Count == 0)
        {
            return TimeSpan.Zero;
        }

        if (ChartData.Values.First().XValues.Count == 0)
        {
            return TimeSpan.Zero;
        }

        return ChartData.Values.First().XValues.Last();
    }

    /// <summary>
    /// When value is false, every line series has its point marker cleared to null. When true, a
    /// line series with a stroke colour gets a new 7×7 ellipse marker in that colour.
    /// </summary>
    public void OnShowDataPointsChanged(bool value)
    {
        IPointMarker? marker = null;

        foreach (var model in RenderableSeriesViewModels.Where(model => model is LineRenderableSeriesViewModel).Cast<LineRenderableSeriesViewModel>())
        {
            if (value)
            {
                if (model.Stroke != null)
                {
                    marker = GetMarker(model.Stroke.Value);
                }
            }

            model.PointMarker = marker;
        }
    }

    private EllipsePointMarker GetMarker(System.Windows.Media.Color color)
    {
        var marker = new EllipsePointMarker
        {
            Width = 7,
            Height = 7,
            Stroke = color
        };
        return marker;
    }

    /// <summary>
    /// Clear the <see cref="ChartData"/>, <see cref="RenderableSeriesViewModels"/> and <see cref="YAxisViewModels"/>.
    /// </summary>
    public void Reset()
    {
        // Everything is cleared on the dispatcher because the collections are bound to the view.
        // The cursor box is added back after Annotations is cleared so the cursors survive a
        // reset, and setting IsDataInSeries to false sends the changed message only if it was
        // true.
        _dispatcherService.Invoke(() =>
        {
            ChartData.Clear();
            RenderableSeriesViewModels.Clear();
            YAxisViewModels.Clear();
            ZoomerYAxisViewModels.Clear();
            ViewportManager.ClearYAxisDictionaries();
            Annotations.Clear();
            _zeroLines.Clear();
            Annotations.Add(_cursorbox);
            TripLog.Clear();
            ViewportManager.ResetXRange();
            IsDataInSeries = false;
        });
    }

    /// <summary>
    /// Reset runs first so that the view model collections are emptied while the surface is still
    /// attached.
    /// </summary>
    public void Release()
    {
        Reset();

        // We want to remove any memory leaks - the sci chart docs says a SciChartSurface can't be re-used after being unloaded so we
        // need to make a new one each time we want to create a chart. So, we detach the surface from the viewport manager to break their
        // reference chain.
        ViewportManager.DetachSciChartSurface();
    }

    public void DeleteSelectedAnnotations()
    {
        // ToArray takes a snapshot, because removing items from Annotations while enumerating it
        // directly would throw. Any selected annotation is removed, including trip lines, zero
        // lines or the cursor box.
        foreach (var annotation in Annotations.Where(x => x.IsSelected).ToArray())
        {
            Annotations.Remove(annotation);
        }
    }

    /// <summary>
    /// Clears and adds channels to chart in either same scale or channel scale.
    /// </summary>
    public void ConfigureSciCharts(IEnumerable<ScopeTraceModel> channels, bool showOnOneYAxis, int fifoCapacity, bool showDataPoints)
    {
        // Every earlier channel, axis, annotation and trip is cleared before the new set is built.
        Reset();

        // Every scope chart will start with a 'fixed'/static hidden Yaxis whose visible range is always reset to a fixed value range.
        var fixedRange = new DoubleRange(0, 10);
        // This hidden axis draws the chart's grid lines: with range 0..10, a major delta of 1 and
        // 5 minors per major, it gives ten major grid divisions. Channel axes draw no grid lines
        // of their own.
        var fixedAxis = new NumericAxisViewModel
        {
            AutoRange = AutoRange.Always,
            AxisTitle = "",
            GrowBy = new DoubleRange(0.0, 0.0),
            AxisAlignment = AxisAlignment.Right,
            Visibility = System.Windows.Visibility.Collapsed,
            TickTextBrush = System.Windows.Media.Brushes.Transparent,
            DrawMajorGridLines = true,
            DrawMinorGridLines = true,
            HasZoomPanModifier = false,
            VisibleRange = fixedRange,
            MajorDelta = 1,
            MinorsPerMajor = 5
        };
        // Any attempt to change this axis's range, such as auto-ranging or zooming, is undone at
        // once, so the grid never moves.
        fixedAxis.VisibleRangeChanged += (_, _) =>
        {
            fixedAxis.VisibleRange = fixedRange;
        };
        YAxisViewModels.Add(fixedAxis);

        // Every channel will be put on its own yaxis, so there will be no overlap, except in zoom mode, then
        // channels will be overlaying each other.
        foreach (var trace in channels)
        {
            // Traces without a selected channel are skipped; AddChannelToScope also skips channel
            // index 0.
            if (trace.SelectedChannel != null)
            {
                AddChannelToScope(trace, showOnOneYAxis, fifoCapacity, showDataPoints);
            }
        }

        if (YAxisViewModels.Count > 0)
        {
            // Index 0 is now the fixed grid axis added above, so trip lines created later are
            // attached to that axis.
            YAxisId = YAxisViewModels[0].Id;
        }

        // Fits the X axis to the data once all channels are in place.
        ViewportManager.ZoomExtentsX();
    }

    private void AddChannelToScope(ScopeTraceModel channel, bool showOnOneYAxis, int fifoCapacity, bool showDataPoints)
    {
        if (channel?.SelectedChannel == null) return;

        // Channel index 0 is never plotted. AddNewDataToChart also skips such tags, so the two
        // methods agree on which series exist.
        if (channel.SelectedChannel.Index == 0)
        {
            return;
        }

        // Ids come from ChartData.Count before this channel's series is added, so in per-channel
        // mode the first plotted channel gets "Y-0", the next "Y-1", and so on; in one-axis mode
        // every channel shares "Y-0".
        channel.YId = showOnOneYAxis ? "Y-0" : $"Y-{ChartData.Count}";

        // The yId are pointing at the yaxis in which the traces are 'plotted'. This yId has to be unique.
        // In the case where all traces are put in the same axis, the placeholder Y-0 are used or else we generate unique id's
        // using the position of the .Count property. Although a defect bug of scicharts breaks this, since the id is used
        // as key in a dictionary we can use this mechanism to try to ensure the tag structure.
        // The yAxis object will be utililized when drawing the graphs
        // in which the 'transform-mx' of the yAxis will be consumed regarding the scicharts rendering mechanism.
        var dataSeries = CreateDataSeriesFor(channel, fifoCapacity);
        // The ChannelTag record is the key; its Number is the same Count used for the id, so keys
        // stay distinct.
        ChartData.Add(dataSeries.Tag, dataSeries);

        var series = CreateRenderableSeriesFor(channel, showDataPoints, dataSeries);
        RenderableSeriesViewModels.Add(series);

        // In one-axis mode the shared axis takes its title, colour and visibility from the first
        // channel only.
        if (showOnOneYAxis)
        {
            // In one-axis mode, only the first channel creates the shared axis, so it is created
            // only while no axis with this id exists yet.
            if (YAxisViewModels.All(y => y.Id != channel.YId))
            {
                CreateSingleYAxisForAll(channel);
            }
        }
        else
        {
            CreateYAxisFor(channel, channel.SelectedChannel.Name);
        }

        // We tryAdd instead of Add to guard for the case where we load a new trace while another is loading.
        ViewportManager.ShowZeroLines.TryAdd(channel.YId, channel.ShowZeroLine);
        ViewportManager.AutoScaleY.TryAdd(channel.YId, channel.AutoScaling);
        ViewportManager.CustomYRange.TryAdd(channel.YId, channel.RangeToShow);

        // Every channel will have a corresponding zero line which can be dragged around to change the offset.
        var zeroLine = CreateZeroLineFor(channel);
        Annotations.Add(zeroLine);
        _zeroLines[channel] = zeroLine;

        // These two calls apply the channel's current settings to the surface too. UpdateYRange
        // only writes when a surface is attached, which is why the TryAdd above is needed before
        // attachment.
        UpdateAutoScaleY(channel.YId, channel.AutoScaling);
        UpdateYRange(channel.YId, channel.RangeToShow);

        // From now on, changes to the channel model are routed to the chart by
        // TraceInfo_PropertyChanged.
        channel.PropertyChanged += TraceInfo_PropertyChanged;
    }

    /// <summary>
    /// Builds the line for one channel, bound to its data series and axis id and tagged with the
    /// same ChannelTag so property changes can find it again. MinMax resampling keeps peaks visible
    /// when points are thinned.
    /// </summary>
    private LineRenderableSeriesViewModel CreateRenderableSeriesFor(ScopeTraceModel channel, bool showDataPoints, XyDataSeries<TimeSpan, double> dataSeries)
    {
        var series = new LineRenderableSeriesViewModel
        {
            DataSeries = ChartData[dataSeries.Tag],
            AntiAliasing = false,
            Stroke = channel.Colour,
            StrokeThickness = 1,
            StyleKey = "ScichartToolTipStyle",
            YAxisId = channel.YId,
            IsVisible = !channel.Hide,
            ResamplingMode = ResamplingMode.MinMax,
            IncludeSeriesValueModifier = true,
            Tag = dataSeries.Tag
        };

        // Keeps the model in step when the series' IsVisible changes from the chart side, writing
        // the opposite value into channel.Hide.
        series.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == "IsVisible")
            {
                channel.Hide = !series.IsVisible;
            }
        };

        if (showDataPoints)
        {
            series.PointMarker = GetMarker(channel.Colour);
        }

        return series;
    }

    /// <summary>
    /// Throws InvalidOperationException when the channel has no selection; callers check this
    /// beforehand.
    /// </summary>
    private XyDataSeries<TimeSpan, double> CreateDataSeriesFor(ScopeTraceModel channel, int fifoCapacity)
    {
        var tag = new ChannelTag(channel.SelectedChannel ?? throw new InvalidOperationException(), ChartData.Count, channel);
        // Data must be appended in ascending time order. The user-defined distribution calculator
        // tells SciChart the data is sorted, unevenly spaced and free of NaN, so it doesn't need
        // to work those properties out from the data.
        var dataSeries = new XyDataSeries<TimeSpan, double>
                         {
                             SeriesName = channel.SelectedChannel.Name,
                             AcceptsUnsortedData = false,
                             Tag = tag,
                             DataDistributionCalculator = new UserDefinedDistributionCalculator<TimeSpan, double>
                                                          {
                                                              IsEvenlySpaced = false,
                                                              ContainsNaN = false,
                                                              IsSortedAscending = true,
                                                              MinXSpacing = 1
                                                          }
                         };
        // A capacity of zero or less leaves the series unbounded; a positive value makes it a FIFO
        // series that keeps only the newest points.
        if (fifoCapacity > 0)
        {
            dataSeries.FifoCapacity = fifoCapacity;
        }

        return dataSeries;
    }

    private static HorizontalLineAnnotationViewModel CreateZeroLineFor(ScopeTraceModel channel)
    {
        // A dashed line at Y = 0 on the channel's axis, in the channel's colour. It is hidden when
        // the zero line is turned off or when the channel itself is hidden; the non-short-circuit
        // | still yields the plain boolean OR.
        var zeroLine = new HorizontalLineAnnotationViewModel
        {
            YAxisId = channel.YId,
            ShowLabel = true,
            StrokeDashArray = new DoubleCollection() { 5, 5 },
            Y1 = 0,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Stroke = channel.Colour,
            StrokeThickness = 1,
            IsEditable = true,
            IsHidden = !channel.ShowZeroLine | channel.Hide,
            StrokeEndLineCap = PenLineCap.Triangle
        };
        // A drag moves the line away from 0 in axis units. The distance is converted to an offset
        // change by dividing by the scaling, and the line then returns to 0. For example, offset
        // 2, scaling 0.5 and a drag to 1.5 give 2 + 1.5 / 0.5 = 5.
        zeroLine.DragEnded += (_, _) =>
        {
            var oldOffset = channel.Offset;
            var newOffset = oldOffset + (zeroLine.Y1 is double yOff ? yOff : 0.0) / channel.Scaling;
            channel.UpdateOffsetAndRange(newOffset);
            zeroLine.Y1 = 0;
        };

        return zeroLine;
    }

    private void TraceInfo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not ScopeTraceModel info)
        {
            return;
        }

        // We don't need to do all the stuff below if the value has changed - this triggers a lot of calls that
        // will lock up the GUI in debug mode. In release mode it is smooth, but why do unnecessary work.
        if (e.PropertyName == "Value")
        {
            return;
        }

        // The series is found by reference to the model held in its tag, not by id, because in
        // one-axis mode every series shares the same axis id.
        var series = RenderableSeriesViewModels
                     .OfType<LineRenderableSeriesViewModel>()
                     .FirstOrDefault(s => s.Tag is ChannelTag tag && ReferenceEquals(tag.Model, info));

        if (series == null)
        {
            return;
        }

        switch (e.PropertyName)
        {
            case "ShowYAxis":
                HideChannelsYAxis(info, series.YAxisId);
                break;
            case "Hide":
            // Hide and ShowZeroLine share one path: the series visibility follows Hide, the zero
            // line is shown only when it is enabled and the channel is visible, and the Y range is
            // widened to include zero.
            case "ShowZeroLine":
                series.IsVisible = !info.Hide;
                ShowZeroLines(info, info.ShowZeroLine & !info.Hide);
                ForceYAutoScale(series.YAxisId);
                break;
            case "Colour":
                series.Stroke = info.Colour;
                if (info.ColourBrush is SolidColorBrush solidBrush)
                {
                    UpdateColour(series.YAxisId, solidBrush, info);
                }

                break;
            case "AutoScaling":
                UpdateAutoScaleY(series.YAxisId, info.AutoScaling);
                // When auto-scaling is turned off, the axis ticks go back to the channel's own
                // scaling.
                if (!info.AutoScaling)
                {
                    YMajorDelta(series.YAxisId, info.Scaling);
                }

                break;
            case "RangeToShow":
                UpdateYRange(series.YAxisId, info.RangeToShow);
                break;
            case "Scaling":
                YMajorDelta(series.YAxisId, info.Scaling);
                break;
            case "Offset":
                // An offset change needs only a redraw.
                ForceRedraw();
                break;
        }
    }

    /// <summary>
    /// Redraws the surface when one is attached; otherwise it does nothing.
    /// </summary>
    public void ForceRedraw()
    {
        ViewportManager.ParentSurface?.InvalidateElement();
    }

    /// <summary>
    /// Find the corresponding LineRenderableSeriesViewModel - that is the actual chart - for the given yId.
    /// </summary>
    /// <param name="yId">The id of the y-axis which the chart should use.</param>
    /// <returns>The chart that has the given y-axis id.</returns>
    private LineRenderableSeriesViewModel? GetSeries(string yId)
    {
        return RenderableSeriesViewModels
               .Where(x => x is LineRenderableSeriesViewModel)
               .Cast<LineRenderableSeriesViewModel>()
               .FirstOrDefault(series => series.YAxisId == yId);
    }

    /// <summary>
    /// Create a <see cref="NumericAxisViewModel"/> (YAxisViewModel/YAxisViewModels)
    /// for each channel. Alignment is right, so it is clearly seen that each axis belongs to one channel.
    /// Each ViewportManager - events are registered for the Y-Axis, so we can keep track of current value.
    /// </summary>
    /// <param name="channel"> The channel informattion </param>
    /// <param name="caption">The caption for the axis.</param>
    private void CreateYAxisFor(ScopeTraceModel channel, string caption)
    {
        // The visible axis for one channel: right-aligned, coloured like the channel, ticks spaced
        // by the channel's scaling, and no grid lines, which come from the fixed axis.
        var viewAxis = new NumericAxisViewModel
        {
            AutoRange = AutoRange.Always,
            AxisTitle = caption + " YAxis",
            Id = channel.YId,
            GrowBy = new DoubleRange(0.1, 0.1),
            AxisAlignment = AxisAlignment.Right,
            Visibility = channel.ShowYAxis ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
            TickTextBrush = channel.ColourBrush,
            MajorDelta = channel.Scaling,
            MinorDelta = channel.Scaling / 4,
            MaxAutoTicks = 10,
            DrawMajorGridLines = false,
            DrawMinorGridLines = false,
            VisibleRange = channel.RangeToShow
        };
        // When the range changes during a user zoom, or while auto-scaling, the new range is
        // turned back into model settings: scaling is a tenth of the span, matching the ten
        // divisions of the fixed grid axis, and offset is -Min divided by that scaling. For
        // example, -5..15 gives scaling 2 and offset 2.5. Outside those two cases the model is
        // left unchanged.
        viewAxis.VisibleRangeChanged += (_, args) =>
        {
            if (!ViewportManager.IsUserZooming() && !channel.AutoScaling)
            {
                return;
            }

            if (args.NewVisibleRange is DoubleRange newRange)
            {
                var rangeMagnitude = newRange.Max - newRange.Min;
                channel.UpdateScaling(rangeMagnitude / 10);
                channel.UpdateOffSet(-newRange.Min / (rangeMagnitude / 10));
            }
        };

        YAxisViewModels.Add(viewAxis);

        // The zoom axes is used as a way to catch zooming events for the different channel axes.
        // There are two axes to be able to set axis alignment. One is left and one is right aligned.
        ZoomerYAxisViewModels.Add(new NumericAxisViewModel
        {
            AutoRange = AutoRange.Auto,
            AxisTitle = caption + " YAxis",
            Id = channel.YId,
            GrowBy = new DoubleRange(0.1, 0.1),
            AxisAlignment = AxisAlignment.Left,
            Visibility = System.Windows.Visibility.Collapsed,
            DrawMajorGridLines = false,
            DrawMinorGridLines = false,
            MaxAutoTicks = 10
        });
    }

    /// <summary>
    /// This is done to enable comparison with all channels on same Y-Axis, only one YAxis is created and every
    /// channel will get the corresponding Y-Axis.
    /// </summary>
    /// <param name="channel"> The channel informattion </param>
    private void CreateSingleYAxisForAll(ScopeTraceModel channel)
    {
        // The shared axis has no tick spacing from any channel, so its ticks come from SciChart's
        // auto ticks.
        YAxisViewModels.Add(new NumericAxisViewModel
        {
            AutoRange = AutoRange.Always,
            AxisTitle = "All channels",
            Id = channel.YId,
            GrowBy = new DoubleRange(0.1, 0.1),
            AxisAlignment = AxisAlignment.Right,
            Visibility = channel.ShowYAxis ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
            TickTextBrush = channel.ColourBrush,
            DrawMajorGridLines = false,
            DrawMinorGridLines = false
        });

        ZoomerYAxisViewModels.Add(new NumericAxisViewModel
        {
            AutoRange = AutoRange.Auto,
            AxisTitle = "All channels",
            Id = channel.YId,
            GrowBy = new DoubleRange(0.1, 0.1),
            AxisAlignment = AxisAlignment.Left,
            Visibility = System.Windows.Visibility.Collapsed,
            DrawMajorGridLines = false,
            DrawMinorGridLines = false,
            MaxAutoTicks = 20
        });
    }

    /// <summary>
    /// The placeholder "Y-0" axis, with a zero-line entry set to false, lets series and annotations
    /// have a valid axis id before any channel is configured. Reset clears it, and then
    /// ConfigureSciCharts provides its own axes.
    /// </summary>
    private void AddDummyAxis()
    {
        const string dummyId = "Y-0";
        // This is Add rather than TryAdd, so an existing "Y-0" key in the viewport manager would
        // throw here.
        ViewportManager.ShowZeroLines.Add(dummyId, false);

        YAxisViewModels.Add(new NumericAxisViewModel
        {
            VisibleRange = new DoubleRange(0.0, 1.0),
            AutoRange = AutoRange.Always,
            AxisTitle = "",
            Id = dummyId,
            GrowBy = new DoubleRange(0.01, 0.01),
            AxisAlignment = AxisAlignment.Right,
            Visibility = System.Windows.Visibility.Collapsed
        });

        ZoomerYAxisViewModels.Add(new NumericAxisViewModel
        {
            AutoRange = AutoRange.Auto,
            AxisTitle = "",
            Id = dummyId,
            GrowBy = new DoubleRange(0.01, 0.01),
            AxisAlignment = AxisAlignment.Left,
            Visibility = System.Windows.Visibility.Collapsed,
            DrawMajorGridLines = false,
            DrawMinorGridLines = false
        });

        YAxisId = dummyId;
    }

    private void HideChannelsYAxis(ScopeTraceModel scopeChannel, string yId)
    {
        var actualAxis = YAxisViewModels.FirstOrDefault(y => y.Id == yId);
        if (actualAxis != null)
        {
            actualAxis.Visibility = scopeChannel.ShowYAxis ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Widens the axis range to include zero before zooming to extents. For example, 2..8 becomes
    /// 0..8 and -8..-2 becomes -8..0, while a range already spanning zero is left as it is.
    /// ZoomExtentsY runs even when no axis with that id exists.
    /// </summary>
    private void ForceYAutoScale(string yId)
    {
        var yAxis = YAxisViewModels.FirstOrDefault(y => y.Id == yId);
        if
        (
            yAxis?.VisibleRange is DoubleRange doubleRange
        )
        {
            if (doubleRange.Max < 0)
            {
                doubleRange.Max = 0;
            }
            // if below or at zero line
            else if (doubleRange.Min > 0)
            {
                doubleRange.Min = 0;
            }

            yAxis.VisibleRange = doubleRange;
        }

        ViewportManager.ZoomExtentsY();
    }

    /// <summary>
    /// The viewport dictionary is keyed by axis id, so in one-axis mode the channel updated last
    /// decides the shared entry.
    /// </summary>
    private void ShowZeroLines(ScopeTraceModel channel, bool showZeroLine)
    {
        var line = _zeroLines.GetValueOrDefault(channel);
        if (line != null)
        {
            line.IsHidden = !showZeroLine;
            ViewportManager.ShowZeroLines[line.YAxisId] = showZeroLine;
        }
    }

    /// <summary>
    /// Only the axis tick text and the zero line take the new colour here; the series stroke is set
    /// by the caller.
    /// </summary>
    private void UpdateColour(string yId, SolidColorBrush newColour, ScopeTraceModel channel)
    {
        // Update axis colour
        var yAxis = YAxisViewModels.FirstOrDefault(y => y.Id == yId);
        if (yAxis != null)
        {
            yAxis.TickTextBrush = newColour;
        }

        // Update line colour
        if (_zeroLines.GetValueOrDefault(channel) is { } line)
        {
            line.Stroke = newColour.Color;
        }
    }

    /// <summary>
    /// The viewport dictionary is always updated, but the surface axis's AutoTicks is set only when
    /// a surface is attached and an axis with this id exists; the Y extents are then recalculated.
    /// </summary>
    private void UpdateAutoScaleY(string yId, bool autoScaleY)
    {
        // Update Viewport Manager
        ViewportManager.AutoScaleY[yId] = autoScaleY;

        // Update SciChart Surface
        var sciAxis = ViewportManager.ParentSurface?.YAxes?.GetAxisById(yId);
        if (sciAxis != null)
        {
            sciAxis.AutoTicks = autoScaleY;
        }

        ViewportManager.ZoomExtentsY();
    }

    /// <summary>
    /// Writes nothing when no surface is attached.
    /// </summary>
    private void UpdateYRange(string yId, DoubleRange range)
    {
        if (ViewportManager.ParentSurface != null)
        {
            ViewportManager.CustomYRange[yId] = range;
        }
    }

    /// <summary>
    /// Same pattern as UpdateAutoScaleY, for the single X axis.
    /// </summary>
    public void UpdateAutoScaleX(bool autoScaleX)
    {
        ViewportManager.AutoScaleX = autoScaleX;

        if (ViewportManager.ParentSurface is { XAxis: not null })
        {
            ViewportManager.ParentSurface.XAxis.AutoTicks = autoScaleX;
        }

        ViewportManager.ZoomExtentsX();
    }

    /// <summary>
    /// Stores the scrolling time window in the viewport manager and fits the X axis to it.
    /// </summary>
    public void UpdateScalingTime(int scalingTime)
    {
        ViewportManager.ScrollingTime = scalingTime;
        ViewportManager.ZoomExtentsX();
    }

    public void AddScopeStreamToChart(ScopeDataStream stream)
    {
        // Streams that haven't finished transferring are ignored completely; nothing is buffered
        // or plotted.
        var transferStatus = stream.TransferStatus;
        if (transferStatus != ScopeTransferStatus.Complete)
        {
            return;
        }

        if (stream.DataPackets != null)
        {
            foreach (var packet in stream.DataPackets)
            {
                // The raw values are kept only as doubles; scaling to true values happens later,
                // per channel, when data is plotted or exported.
                ScopeDataRecords.Add(new ScopeDataRecord
                                     {
                                         Time = packet.TimeStamp,
                                         Values = Array.ConvertAll(packet.Values, item => (double)item)
                                     });
            }

            var chartData = SciChartData.GetData(stream);
            AddNewDataToChart(chartData);
        }
    }

    public void AddScopeDataRecordsToChart(ScopeDataRecord[] data)
    {
        AddNewDataToChart(SciChartData.GetData(data));
    }

    /// <summary>
    /// A cancelled dialog returns an empty name and ends the export. Values are written with the
    /// invariant culture, so decimals always use a period. Each record's i-th value is converted by
    /// the i-th channel, so channels must be in the same order as the record's values and be at
    /// least as many.
    /// </summary>
    public void SaveScopeDataToCsv(ScopeFile chartData, IEnumerable<IScopeChannel> channels)
    {
        var filename = _messageService.ShowSaveDialog(AppStrings.DefaultScopeExportCsvName, AppStrings.CSVExtension, AppStrings.CSVExtensionDesc);

        if (string.IsNullOrEmpty(filename)) return;

        var data = chartData.GetData();

        using StreamWriter sw = new(filename);
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            NewLine = Environment.NewLine,
            HasHeaderRecord = true
        };
        // Declared after the stream writer, so it is disposed first and flushes its buffer into
        // the stream before the file is closed.
        using var csv = new CsvWriter(sw, config);

        var actualChannels = WriteChannelHeadersToCSV(channels, csv);

        foreach (var record in data)
        {
            csv.WriteField(record.Time.TotalMilliseconds);
            for (var i = 0; i < record.Values.Length; i++)
            {
                var scopeValue = record.Values[i];
                var value = actualChannels[i].GetTrueValue(scopeValue);
                csv.WriteField(value);
            }

            csv.NextRecord();
        }
    }

    /// <summary>
    /// Writes the header row, the time column followed by one column per channel name, and returns
    /// the channels as an array so callers can index them by column.
    /// </summary>
    public static IScopeChannel[] WriteChannelHeadersToCSV(IEnumerable<IScopeChannel> channels, CsvWriter csv)
    {
        csv.WriteField(AppStrings.CsvTimeHeader);
        var actualChannels = channels as IScopeChannel[] ?? channels.ToArray();
        foreach (var channel in actualChannels)
        {
            csv.WriteField(channel.Name);
        }

        csv.NextRecord();
        return actualChannels;
    }

    /// <summary>
    /// All series are appended inside one suspended-update block, so the chart redraws once. The
    /// i-th series whose tag has a channel index above zero takes the i-th value array, all against
    /// the same time array, so the order of ChartData must match the order of scichartData.Values.
    /// </summary>
    private void AddNewDataToChart(SciChartData scichartData)
    {
        using (ViewportManager.SuspendUpdates())
        {
            var yAxisViewId = 0;

            foreach (var dataSeries in ChartData)
            {
                if
                (
                    dataSeries.Key is not ChannelTag { Channel.Index: > 0 } scopeChannel
                ) continue;

                var converted = ConvertValues(scichartData.Values[yAxisViewId], scopeChannel);

                dataSeries.Value.Append(scichartData.Times, converted);

                yAxisViewId++;

                IsDataInSeries = true;
            }
        }
    }

    /// <summary>
    /// Produces a new array of true values the same length as the raw input; an empty input gives
    /// an empty array.
    /// </summary>
    private static double[] ConvertValues(double[] originalValues, ChannelTag scopeChannel)
    {
        var length = originalValues.Length;
        var converted = new double[length];

        for (var i = 0; i < length; i++)
        {
            var original = originalValues[i];
            converted[i] = scopeChannel.Channel.GetTrueValue(original);
        }

        return converted;
    }

    /// <summary>
    /// Recomputes the cursor time. The box edge is moved only when the change didn't come from a
    /// drag, because during a drag the box already sits at this position.
    /// </summary>
    partial void OnCursor1X1RelativeChanged(double value)
    {
        Cursor1X1 = GetXValueFromRelative(value);
        if (!_isCursorBoxBeingDragged)
        {
            _cursorbox.X1 = Cursor1X1Relative;
        }
    }

    partial void OnCursor2X1RelativeChanged(double value)
    {
        Cursor2X1 = GetXValueFromRelative(value);
        if (!_isCursorBoxBeingDragged)
        {
            _cursorbox.X2 = Cursor2X1Relative;
        }
    }

    /// <summary>
    /// Sent through the weak-reference messenger, so receivers don't need a reference to this class
    /// and the messenger doesn't keep them alive.
    /// </summary>
    partial void OnIsDataInSeriesChanged(bool value)
    {
        WeakReferenceMessenger.Default.Send(new ScopeIsDataInSeriesChangedMessage(value));
    }
    /// <summary>
    /// The static logger used by LoadApi.
    /// </summary>
    private static readonly ILogger Log = LogFactoryManager.CreateLogger<ScichartsManager>();

    /// <summary>
    /// Used as the ChartData key and as the series tag; record equality compares Channel, Number
    /// and Model together, so Number keeps keys distinct even for the same channel.
    /// </summary>
    public record ChannelTag(IScopeChannel Channel, int Number, ScopeTraceModel Model);
}
