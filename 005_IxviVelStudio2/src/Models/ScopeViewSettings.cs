/*
 * Holds scope chart view options as observable, validatable properties and persists them as XML in
 * the user settings folder. Two stepper models stay in sync with ScopePollDelay and MajorTickDelta
 * in both directions, through their ValueChanged handlers and the generated change callbacks.
 * CanEdit, the FiFo counts, ScopeTheme and UpdateToolTips are runtime-only and are not written by
 * Save. Open builds the instance through its constructor, so the steppers are wired before saved
 * values are applied.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using SciChart.Charting.ChartModifiers;

namespace IxviVelStudio2.Models;

[Serializable]
public partial class ScopeViewSettings : ObservableValidator
{
    [XmlIgnore]
    private const string DarkTheme = "SciChartv4Dark";
    [XmlIgnore]
    private const string LightTheme = "ExpressionLight";
    
    public const int MaxFiFoCount = 60_000;
    public const int UnLimitedFiFo = 0;
    public const int MajorTickCount = 10;
    
    [ObservableProperty]
    private bool _autoScaleX = true;

    [ObservableProperty]
    private bool _enableDoubleClickToZoomToExtents = true;

    private bool _canEdit;

    private int _currentFiFoCount;
 
    [ObservableProperty]
    private int _scopePollDelay;

    private int _fifoCapacity = MaxFiFoCount;

    [ObservableProperty]
    private bool _isDarkTheme = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScrollingTime))]
    [Range(0.001,8640)]
    private double _majorTickDelta = 1;

    [ObservableProperty]
    [Range(0.001,8640)]
    private double _minorTickDelta = 0.25;

    [ObservableProperty]
    private bool _showDataPoints;

    [ObservableProperty]
    private bool _showOnOneYAxis;

    private string _scopeTheme = DarkTheme;

    [ObservableProperty]
    private bool _showScopePollDelay = true;

    [ObservableProperty]
    private bool _showCursorTimesAtTop = true;

    [ObservableProperty]
    private bool _showLegend = true;

    [ObservableProperty]
    private bool _showToolTipsOnVerticalLines = true;

    [ObservableProperty]
    private bool _showValueTooltips = true;

    private Action<ShowTooltipOptions>? _updateToolTips;

    /// <summary>
    /// The poll delay stepper starts at 10 and steps through the listed values. DecimalPlaces 0
    /// matches the int ScopePollDelay it feeds.
    /// </summary>
    public NonLinearStepsDoubleStepperControlModel ScopePollStepperModel { get; } = new(10, new double[]{ 1, 5, 10, 50, 100, 500, 1000 }, false)
        {
            DecimalPlaces = 0,
        };

    public DoubleStepperControlModel ManualTimeScalingStepperModel { get; } = new(0, 1, 1,360, 0);


    public ScopeViewSettings()
    {
        ManualTimeScalingStepperModel.ValueChanged += ManualTimeScalingStepperModel_ValueChanged;
        ScopePollStepperModel.ValueChanged += ScopePollStepperModel_ValueChanged;
    }

    [XmlIgnore]
    public bool CanEdit
    {
        get => _canEdit;
        set => SetProperty(ref _canEdit, value);
    }

    [XmlIgnore]
    public int CurrentFiFoCount
    {
        get => _currentFiFoCount;
        set => SetProperty(ref _currentFiFoCount, value);
    }

    [XmlIgnore]
    public int FifoCapacity
    {
        get => _fifoCapacity;
        set => SetProperty(ref _fifoCapacity, value);
    }

    [XmlIgnore]
    public string ScopeTheme
    {
        get => _scopeTheme;
        set => SetProperty(ref _scopeTheme, value);
    }

    [XmlIgnore]
    public TimeSpan ScrollingTime => TimeSpan.FromSeconds(MajorTickDelta * MajorTickCount);

    private void ScopePollStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        // The cast truncates any fraction, so 10.7 becomes 10.
        ScopePollDelay = (int)ScopePollStepperModel.Value;
    }

    private void ManualTimeScalingStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        MajorTickDelta = ManualTimeScalingStepperModel.Value;
    }

    partial void OnIsDarkThemeChanged(bool value)
    {
        ScopeTheme = value ? DarkTheme : LightTheme;
    }

    partial void OnMajorTickDeltaChanged(double value)
    {
        // Pushes the new tick delta back to the stepper. The generated setter skips this callback
        // when the value is unchanged, which ends the round trip started by the stepper handler.
        ManualTimeScalingStepperModel.Value = MajorTickDelta;
    }

    partial void OnScopePollDelayChanged(int value)
    {
        ScopePollStepperModel.Value = value;
    }

    partial void OnShowToolTipsOnVerticalLinesChanged(bool value)
    {
        // True maps to showing tooltips on left mouse button down and false to never showing them;
        // nothing happens while no callback is set.
        UpdateToolTips?.Invoke(value? ShowTooltipOptions.MouseLeftButtonDown : ShowTooltipOptions.Never);
    }

    [XmlIgnore]
    public Action<ShowTooltipOptions>? UpdateToolTips
    {
        get => _updateToolTips;
        set
        {
            _updateToolTips = value;

            // Applies the current setting as soon as a callback is attached, so the chart gets it
            // without waiting for the next change.
            if (_updateToolTips is not null)
            {
                OnShowToolTipsOnVerticalLinesChanged(ShowToolTipsOnVerticalLines);
            }
        }
    }

    private static readonly string _settingsPath = Path.Combine(OptiToolDirectories.UserSettingsPath, "ScopeSettings.xml");

    public void Save()
    {
        var serializer = new XmlSerializer(typeof(ScopeViewSettings));
        var maybeDirectory = Path.GetDirectoryName(_settingsPath);
        // Creates the settings folder on first save, before the file is opened for writing.
        if (!Directory.Exists(maybeDirectory))
        {
            Directory.CreateDirectory(maybeDirectory!);
        }

        try
        {
            using TextWriter writer = new StreamWriter(_settingsPath);
            // Write errors are caught and not reported, so Save returns normally either way.
            serializer.Serialize(writer, this);
        }
        catch {}
    }

    public static bool DoesSettingsExist() => File.Exists(_settingsPath);

    public static ScopeViewSettings? Open()
    {

        try
        {
            var deserializer = new XmlSerializer(typeof(ScopeViewSettings));
            using TextReader reader = new StreamReader(_settingsPath);
            // A missing file or unreadable XML yields null; callers can check DoesSettingsExist
            // first.
            return deserializer.Deserialize(reader) as ScopeViewSettings;
        }
        catch
        {
            return null;
        }


    }


}
