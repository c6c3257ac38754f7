using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Messages;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;
using SciChart.Data.Numerics;

namespace IxviVelStudio2.ViewModels;

public partial class ParameterChartViewModel: ParameterWatchViewModel
{
    /*
     * Chart series and visuals
     */
    private readonly Dictionary<string, IXyDataSeries<TimeSpan, double>> _chartData = new();
    public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; } = new();
    public DefaultViewportManager ViewPort { get; } = new DefaultViewportManager();

    // We support up to 20 parameters - assume that is all the colours we need
    private readonly SolidColorBrush[] _presetBrushes = new[]
    {
         Brushes.Red,
         Brushes.LimeGreen,
         Brushes.Gold,
         Brushes.DodgerBlue,
         Brushes.DeepPink,
         Brushes.Brown,
         Brushes.BlueViolet,
         Brushes.Magenta,
         Brushes.Chocolate,
         Brushes.Olive,
         Brushes.White,
         Brushes.Yellow,
         Brushes.Green,
         Brushes.Orange,
         Brushes.Orchid,
         Brushes.Purple,
         Brushes.Khaki,
         Brushes.SkyBlue,
         Brushes.SlateGray,
         Brushes.BurlyWood,
     };

    private static readonly ILogger Log = BelsaBex.Logging.LogFactoryManager.CreateLogger("ParameterChartViewModel");

    private int _fifoLimit;

    /*
     * UI controls
     */
    // Additional parameter that is needed for chart only - elapsed time
    [ObservableProperty]
    private int _numberOfSecondsToRecord = 5;

    // Currently selected parameter in search list
    [ObservableProperty]
    private Parameter _selectedParameter;
    public bool CanEdit => !IsRunning;

    // Chart running indicator - to disable editing parameter list while chart is running to avoid PARAST access
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEdit))]
    private bool _isRunning;

    public ParameterChartViewModel(IMessageService messageService, IDispatcherService dispatcherService, IDockLayoutManager dockLayoutManager, IDrive drive) :
        base(messageService, dispatcherService, dockLayoutManager, drive, true)
    {
        // Must run before any series is created so new series get the FIFO limit for the initial
        // window.
        UpdateFiFoSize();
        Drive.OnlineModeChanged += Drive_OnlineModeChanged;
        _timer.Tick += Timer_Tick;
        _timer.Interval = TimeSpan.FromMilliseconds(_timerTick);
    }

    private void Drive_OnlineModeChanged(object sender, OnlineModeChangedEventArgs args)
    {
        // If we go off line with chart still running then stop it
        if (args.Status != OnlineMode.Online)
        {
            // Anything other than Online stops charting; the collected data stays on the chart.
            StopChart();
        }
    }

    /*
     *  Handle number of seconds to record change
     */
    partial void OnNumberOfSecondsToRecordChanged(int value)
    {
        UpdateFiFoSize();
    }

    private void UpdateFiFoSize()
    {
        // With the 50 ms tick, 5 seconds keeps 5000 / 50 = 100 points per series before the oldest
        // drop out; integer division truncates.
        _fifoLimit = (NumberOfSecondsToRecord * 1000) / _timerTick;
        foreach (var chartData in _chartData)
        {
            // Series already on the chart are resized in place, so changing the window applies
            // without restarting.
            chartData.Value.FifoCapacity = _fifoLimit;
        }
    }

    /// <summary> 
    /// Timer data collection control
    /// </summary>
    private readonly int _timerTick = 50;
    private readonly DispatcherTimer _timer = new();
    private DateTime _startTime = DateTime.MinValue;

    /// <summary>
    /// Process Timer Tick - it might run a bit slower...
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
        // A tick already queued can still arrive after StopChart, so nothing is appended once
        // stopped.
        if (!IsRunning)
            return;

        // Any failure drops the whole tick; the next tick tries again.
        try
        {
            // Do this on the ui thread to avoid multi thread access to control resources
            using (ViewPort.SuspendUpdates())
            {
                for (int i = 0; i < WatchList.Count; i++)
                {
                    var p = WatchList[i];
                    // Try and parse the parameter using its current display value if it is numeric
                    AppendDataToChart(p.ObjectId.ToString() ?? i.ToString(), DateTime.UtcNow, double.TryParse(p.DisplayValue, out var dbl) ? dbl : p.ValueRaw.AsDouble);
                }
            }
        }
        catch
        {
            // Ignore errors for parameters changed while in use
            Log.LogError("Failed to append data to chart");
        }
    }
    /// <summary>
    /// Append a value to the chart series of the given parameter (time relative to chart start)
    /// </summary>
    private void AppendDataToChart(string objectIdString, DateTime time, double value)
    {
        // lock because it will be modified by main UI thread as additional parameters added
        lock (_chartData)
        {
            if (_chartData.TryGetValue(objectIdString, out var chartData))
            {
                var diff = time - _startTime;

                // ignore 0 timespans and angry scichart will not accept duplicates
                if (diff> TimeSpan.Zero && (chartData.XValues.Count == 0 || diff > chartData.XValues[^1]))
                {
                    chartData.Append(diff, value);
                }
            }
        }
    }

    internal override void AddNewParametersHandler(object recipient, AddParameterToWatch message)
    {
        // Ignore added params for info watch tab
        if (!message.IsForChart)
        {
            return;
        }
        // We support up to 20 parameters - assume that is all the colours we need
        if (WatchList.Count + message.Value.Count <= _presetBrushes.Length)
        {
            // Add to our own watch list
            base.AddNewParametersHandler(recipient, message);

            // If we are already running - then add the chart bindings (else apply on next START)
            if (!IsRunning)
                return;

            // Add the binding to the chart
            foreach (var item in message.Value)
            {
                if (item is not Parameter p)
                {
                    continue;
                }

                // does it match any of our existing serieses - if so it is already running on chart and is already defined in chart axis
                var s = p.ObjectId.ToString();
                // An ObjectId already keyed in the dictionary is already plotted, so binding it
                // again is skipped.
                if (s != null && _chartData.ContainsKey(s))
                {
                    continue;
                }

                // Definitely not one we have seen before - find it's index in watch list
                foreach (BelsaBex.Ots.Parameters.IParameter checkParam in WatchList)
                {
                    if (checkParam.Equals(p))
                    {
                        // The colour index is the current series count, so it stays within the
                        // preset brushes only while the watch list holds no more than twenty.
                        AddParameterToChart(checkParam, _chartData.Count);
                        break;
                    }
                }
            }
        }
        else
        {
            _ = _messageService.ShowInformationAsync(string.Format(Resources.Strings.AppStrings.TooManyParameters, _presetBrushes.Length), Resources.Strings.AppStrings.Caption_TooManyParameters);
        }
    }

    /// <summary>
    /// Start button pressed
    /// </summary>
    [RelayCommand]
    private void StartChart()
    {
        if (!IsRunning)
        {
            // Set up the data sources as they may have been changed by user
            lock (_chartData)
            {
                // Earlier series and their data are discarded, so each start begins with a fresh
                // chart.
                _chartData.Clear();
                RenderableSeriesViewModels.Clear();

                // Set before seeding so the seed points sit at offset zero and later ticks produce
                // positive offsets.
                _startTime = DateTime.UtcNow;

                int i = 0;
                foreach (var p in WatchList)
                {
                    AddParameterToChart(p, i);
                    // Seeds each series with the current value at time zero so a line is drawn
                    // from the start.
                    _chartData[p.ObjectId.ToString() ?? i.ToString()].Append(TimeSpan.Zero, p.ValueRaw.AsDouble);
                    i += 1;
                }
            }

            // Set before starting the timer so the first tick does not return early.
            IsRunning = true;
            _timer.Start();
        }
    }

    /// <summary>
    /// Add p to chart using i as index into colour array
    /// </summary>
    /// <param name="p"></param>
    /// <param name="i"></param>
    private void AddParameterToChart(IParameter p, int i)
    {
        // Initialise with empty lists
        var dataSeries = new XyDataSeries<TimeSpan, double>
        {
            SeriesName = p.Description,
            AcceptsUnsortedData = false,
            FifoCapacity = _fifoLimit
        };

        // Lock in case the timer tick is running disrupting data - complete parameter set before data flow starts
        lock (_chartData)
        {
            // Index by params objectId so that parameters can be identified without index references being lost
            if (!_chartData.TryAdd(p.ObjectId.ToString() ?? i.ToString(), dataSeries))
            {
                // Already on the chart - abandon
                return;
            }
        }

        // It is now impossible to create a colour from an argb hex string in scichart
        // So we have to store it in the Parameter type for analysing / display / printing
        p.ColourString = new ColorConverter().ConvertToString(_presetBrushes[i].Color);

        // Add to the chart run time - Series Data is a dictionary entry selected by objectId
        var lineSeriesViewModel = new LineRenderableSeriesViewModel
        {
            DataSeries = _chartData[p.ObjectId.ToString() ?? i.ToString()],
            AntiAliasing = false,
            Stroke = _presetBrushes[i].Color,
            StrokeThickness = 1,
            ResamplingMode = ResamplingMode.MinMax,
            IncludeSeriesValueModifier = true
        };

        // Added outside the lock; only StartChart and the message handler call this, and the timer
        // only reads the dictionary.
        RenderableSeriesViewModels.Add(lineSeriesViewModel);
    }

    /// <summary>
    /// Stop button pressed, also called internally when online drops off, which can obviouslly happen due to comms problems etc
    /// </summary>
    [RelayCommand]
    private void StopChart()
    {
        // Stopping the timer first means no more ticks are raised once IsRunning is cleared.
        _timer.Stop();
        IsRunning = false;
    }
}
