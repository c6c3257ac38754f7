/*
 * A view-model that holds the capture settings for a drive scope: continuous or triggered mode,
 * trigger source, edge, level, pre-trigger, sample time and logging choices. Three stepper models
 * feed their values into observable properties through ValueChanged handlers. The generated
 * property-change hooks push those values back into the steppers, the chart cursor and the chart X
 * range. ScopeGeneration decides which Show flags are raised and how the capture buffer is sized.
 * GetOperation and SetOperation convert to and from a ScopeOperation, storing the trigger level as
 * an integer scaled by ten.
 */
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Scicharts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BelsaBex.Ots;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.Models;

public partial class ScopeOperationModel : ObservableObject
{
    /// <summary>
    /// Resolves a channel number to its channel description, or null.
    /// UpdateTriggerLevelUsingChannel uses it to take the trigger level bounds, decimal places and
    /// units from the channel.
    /// </summary>
    private readonly Func<byte, IScopeChannel?> _getChannel;
    private readonly ScichartsManager _chartManager;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Returns how many channels are selected; for generation 3 the fixed sample buffer is divided
    /// by this count.
    /// </summary>
    private readonly Func<int> _getNumberOfChannelsSelected;

    /// <summary>
    /// Each key is the interval and each value is its display text; TimeSpan.Zero is labelled as
    /// streaming. The constructor selects the first enumerated entry.
    /// </summary>
    public Dictionary<TimeSpan, string> LoggingIntervals { get; } = new()
    {
        {TimeSpan.Zero, AppStrings.Stream},
        {TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1).GetTimeString()},
        {TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2).GetTimeString()},
        {TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5).GetTimeString()},
        {TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10).GetTimeString()},
        {TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30).GetTimeString()},
        {TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1).GetTimeString()},
        {TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2).GetTimeString()},
        {TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5).GetTimeString()},
        {TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10).GetTimeString()},
        {TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(30).GetTimeString()},
        {TimeSpan.FromHours(1), TimeSpan.FromHours(1).GetTimeString()}
    };

    /// <summary>
    /// Keys are sample counts, with double.PositiveInfinity standing for no limit. The constructor
    /// selects the first enumerated entry.
    /// </summary>
    public Dictionary<double, string> SampleLimits { get; } = new()
    {
        {double.PositiveInfinity, AppStrings.Samples_Infinite},
        {1_000_000, AppStrings.Samples_1M},
        {100_000, AppStrings.Samples_100k},
        {10_000, AppStrings.Samples_10k}
    };

    /// <summary>
    /// Its value reaches PreTrigger through PreTriggerStepperModel_ValueChanged, and
    /// OnPreTriggerChanged writes it back.
    /// </summary>
    public DoubleStepperControlModel PreTriggerStepperModel { get; } = new(0, 5, 0, 100, 0);

    public DoubleStepperControlModel TriggerLevelStepperModel { get; } =
        new(0, 1, int.MinValue, int.MaxValue, 1);

    /// <summary>
    /// Its value is cast to ushort into SampleTime by SampleTimeStepperModel_ValueChanged.
    /// </summary>
    public DoubleStepperControlModel SampleTimeStepperModel { get; } = new(10, 1, 1, 60000, 0);

    public List<TriggerOption> TriggerOptions { get; } = [];
    /// <summary>
    /// These collections are refilled in place by SetOperation and copied into lists by
    /// GetOperation.
    /// </summary>
    public ObservableCollection<byte> ChannelTrigger { get; } = [];
    public ObservableCollection<IParameter> AvailableParameters { get; } = [];
    public ObservableCollection<Trip> AvailableTrips { get; } = [];
    public ObservableCollection<byte> AvailableDigitalInputs { get; } = [];

    /// <summary>
    /// Pre-trigger as a percentage. It is kept in step with PreTriggerCursorRelativePostition,
    /// which holds PreTrigger / 100.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreTriggerCursorLabelValue))]
    private ushort _preTrigger;

    /// <summary>
    /// A fraction of the chart width. Setting it writes back PreTrigger as the value times 100,
    /// truncated. The two hooks stop calling each other once the generated setter sees an unchanged
    /// value; for example, 50 becomes 0.5, and 0.5 becomes 50 again.
    /// </summary>
    [ObservableProperty] private double _preTriggerCursorRelativePostition;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SampleTimeDescription))]
    private bool _isContinuousCapture = true;

    [ObservableProperty] private bool _isRisingEdge = true;
    [ObservableProperty] private bool _isVisible = true;

    /// <summary>
    /// Milliseconds per sample: in triggered mode the capture length is buffer samples times this
    /// value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreTriggerCursorLabelValue))]
    [NotifyPropertyChangedFor(nameof(SampleTimeDescription))]
    private ushort _sampleTime;

    /// <summary>
    /// Values 1, 2 and 3 are handled: 1 hides the panel, and 2 and 3 choose which controls show and
    /// how the buffer is sized.
    /// </summary>
    [ObservableProperty] private int _scopeGeneration;
    [ObservableProperty] private byte _selectedChannel = 1;
    [ObservableProperty] private byte _selectedDigitalInput = 1;
    [ObservableProperty] private IParameter? _selectedParameter;
    [ObservableProperty] private TriggerOption? _selectedTriggerOption;

    [ObservableProperty]
    private Trip? _selectedTrip;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showAvailableDigitalInputs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showAvailableParameters;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showAvailableTrips;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showChannelTriggers;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showContinuousCapture;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showEdge;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    [NotifyPropertyChangedFor(nameof(PreTriggerCursorLabelValue))]
    private bool _showPreTrigger;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showSampleTime;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showTriggerLevel;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOperations))]
    private bool _showTriggerOptions;

    /// <summary>
    /// Held in display units. GetOperation stores it multiplied by ten, and SetOperation divides it
    /// back.
    /// </summary>
    [ObservableProperty] private double _triggerLevel;

    [ObservableProperty]
    private string _triggerLevelPostFix = "";

    [ObservableProperty]
    private string _scopeLogFilePath = "";

    [ObservableProperty] private bool _logToFile;

    [ObservableProperty] private KeyValuePair<TimeSpan, string> _selectedLoggingInterval;

    [ObservableProperty] private KeyValuePair<double, string>? _selectedSampleLimit;

    [RelayCommand]
    private async Task SelectScopeLogFilePath()
    {
        // The chosen path is assigned whatever the dialog returns.
        ScopeLogFilePath = await _messageService.ShowSaveDialogAsync(
            AppStrings.DefaultScopeCsvName,
            AppStrings.CSVExtension,
            AppStrings.CSVExtensionDesc,
            null);
    }

    /// <summary>
    /// The stepper events are wired before any defaults are set, so later stepper changes reach the
    /// bound properties.
    /// </summary>
    public ScopeOperationModel(Func<int> getNumberOfChannelsSelected, Func<byte, IScopeChannel?> getChannel,
        ScichartsManager chartManager, IMessageService messageService)
    {
        _getNumberOfChannelsSelected = getNumberOfChannelsSelected;
        _getChannel = getChannel;
        _chartManager = chartManager;
        _messageService = messageService;
        PreTriggerStepperModel.ValueChanged += PreTriggerStepperModel_ValueChanged;
        TriggerLevelStepperModel.ValueChanged += TriggerLevelStepperModel_ValueChanged;
        SampleTimeStepperModel.ValueChanged += SampleTimeStepperModel_ValueChanged;
        // Raises SampleTimeDescription once, so a view bound before any SampleTime change shows
        // the text.
        OnPropertyChanged(nameof(SampleTimeDescription));
        SelectedSampleLimit = SampleLimits.First();
        SelectedLoggingInterval = LoggingIntervals.First();
    }

    /// <summary>
    /// Shows the percentage together with the time the chart manager maps the cursor fraction to.
    /// The text ends in a carriage return.
    /// </summary>
    public string PreTriggerCursorLabelValue =>
        $"{AppStrings.PreTrigger} : {PreTrigger}% {_chartManager.GetXValueFromRelative(PreTriggerCursorRelativePostition).GetTimeString()}\r";

    public event EventHandler? SampleTimeChanged;

    /// <summary>
    /// Throws in continuous mode, so callers must check IsContinuousCapture first. The duration is
    /// buffer samples times SampleTime in ms. For example, generation 2 with SampleTime 10 gives
    /// 512 × 10 = 5120 ms. Generation 3 drops one sample period: with 4 channels it is 2048 × 10 −
    /// 10 = 20470 ms. It returns zero when no buffer size applies.
    /// </summary>
    public TimeSpan GetTriggerDuration()
    {
        if (IsContinuousCapture)
        {
            throw new InvalidOperationException("Trigger duration is not valid for this mode");
        }

        var triggerSamples = CalculateScopeChannelBufferSize();

        if (triggerSamples == 0)
        {
            return TimeSpan.Zero;
        }

        var result = TimeSpan.FromMilliseconds(triggerSamples * SampleTime);

        // Adjust time range to match scope in N3
        if (ScopeGeneration == 3)
        {
            result -= TimeSpan.FromMilliseconds(SampleTime);
        }

        return result;
    }

    /// <summary>
    /// The continuous branch multiplies and then divides by the same constant, so it yields
    /// SampleTime in milliseconds; for example, 10 gives 10 ms. The triggered branch shows the
    /// total capture period from GetTriggerDuration. The mode is checked first, so this getter
    /// never reaches the exception in GetTriggerDuration.
    /// </summary>
    public string SampleTimeDescription
    {
        get
        {
            TimeSpan timeSpan;
            string description;

            if (IsContinuousCapture)
            {
                var millisecondsInAMinute = TimeSpan.FromMinutes(1).TotalMilliseconds;
                timeSpan = TimeSpan.FromMilliseconds(millisecondsInAMinute * SampleTime / millisecondsInAMinute);
                description = AppStrings.SampleTimeDescription;
            }
            else
            {
                timeSpan = GetTriggerDuration();
                description = AppStrings.TotalCapturePeriod;
            }

            return string.Format(description, timeSpan.GetTimeString().Trim());
        }
    }

    /// <summary>
    /// Each Show flag carries a NotifyPropertyChangedFor on this property, so it updates whenever
    /// any flag changes.
    /// </summary>
    public bool ShowOperations => ShowMode
                                  || ShowTriggerOptions
                                  || ShowChannelTriggers
                                  || ShowAvailableParameters
                                  || ShowAvailableTrips
                                  || ShowAvailableDigitalInputs
                                  || ShowEdge
                                  || ShowTriggerLevel
                                  || ShowPreTrigger
                                  || ShowSampleTime
                                  || ShowContinuousCapture;

    /// <summary>
    /// Generation 2 always uses 512 samples. Generation 3 shares 8192 samples among the selected
    /// channels with integer division; for example, 3 channels get 2730 each. Any other generation,
    /// or zero channels, gives 0.
    /// </summary>
    public int CalculateScopeChannelBufferSize()
    {
        var channelCount = _getNumberOfChannelsSelected.Invoke();
        var triggerSamples = 0;

        if (ScopeGeneration == 2)
        {
            triggerSamples = 512;
        }
        else if (ScopeGeneration == 3 && channelCount > 0)
        {
            // N3 has a fix buffer size, this has to be divided by number of channels
            triggerSamples = 8192 / channelCount;
        }

        return triggerSamples;
    }

    private void SampleTimeStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        SampleTime = (ushort)SampleTimeStepperModel.Value;
    }

    private void TriggerLevelStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        TriggerLevel = TriggerLevelStepperModel.Value;
    }

    /// <summary>
    /// The cursor is updated here as well as in OnPreTriggerChanged, which the generated setter
    /// skips when the value is unchanged.
    /// </summary>
    private void PreTriggerStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        PreTrigger = (ushort)PreTriggerStepperModel.Value;
        PreTriggerCursorRelativePostition = PreTrigger / 100.0;
    }

    /// <summary>
    /// Re-applies the channel bounds without changing SelectedChannel, whose hook would not fire
    /// for the same value.
    /// </summary>
    public void InvokeChannelUpdate()
    {
        UpdateTriggerLevelUsingChannel(SelectedChannel);
    }


    /// <summary>
    /// With no channel found, the bounds fall back to the short.MinValue..ushort.MaxValue range
    /// with one decimal place and no units, and an out-of-range level is reset to 1. With a
    /// channel, its minimum, maximum, precision and units are used, and an out-of-range level is
    /// reset to the channel default. A level already inside the bounds is kept.
    /// </summary>
    private void UpdateTriggerLevelUsingChannel(byte value)
    {
        var selectedChannel = _getChannel?.Invoke(value);
        if (selectedChannel == null)
        {
            TriggerLevelStepperModel.MinValue = short.MinValue;
            TriggerLevelStepperModel.MaxValue = ushort.MaxValue;
            TriggerLevelStepperModel.DecimalPlaces = 1;
            TriggerLevelPostFix = "";
            if (TriggerLevel < short.MinValue || TriggerLevel > ushort.MaxValue)
            {
                TriggerLevel = 1;
            }
        }
        else
        {
            TriggerLevelStepperModel.MinValue = selectedChannel.Minimum;
            TriggerLevelStepperModel.MaxValue = selectedChannel.Maximum;
            TriggerLevelStepperModel.DecimalPlaces = (uint)selectedChannel.DecimalPlaces;
            TriggerLevelPostFix = selectedChannel.Units;
            if (TriggerLevel < selectedChannel.Minimum || TriggerLevel > selectedChannel.Maximum)
            {
                TriggerLevel = selectedChannel.Default;
            }
        }
    }

    /// <summary>
    /// A null parameter leaves the current bounds and level untouched. Otherwise the raw limits and
    /// precision apply, and an out-of-range level is reset to the factory default.
    /// </summary>
    private void UpdateTriggerLevelUsingParameter(IParameter? value)
    {
        if (value != null)
        {
            TriggerLevelStepperModel.MinValue = (double)value.MinRaw;
            TriggerLevelStepperModel.MaxValue = (double)value.MaxRaw;
            TriggerLevelStepperModel.DecimalPlaces = (uint)value.ValueRaw.Precision;
            TriggerLevelPostFix = value.Units;
            if (TriggerLevel < value.MinRaw || TriggerLevel > value.MaxRaw)
            {
                TriggerLevel = (double)value.FactoryDefaultRaw;
            }
        }
    }

    /// <summary>
    /// In generation 3 only the pre-trigger control depends on the mode. In generation 2, sample
    /// time, pre-trigger and trigger options are all hidden in continuous mode. The
    /// SampleTimeChanged event is raised because the meaning of the sample time text changes with
    /// the mode.
    /// </summary>
    partial void OnIsContinuousCaptureChanged(bool value)
    {
        if (ScopeGeneration == 3)
        {
            ShowPreTrigger = !value;
        }
        else if (ScopeGeneration == 2)
        {
            ShowSampleTime = !value;
            ShowPreTrigger = !value;
            ShowTriggerOptions = !value;
        }

        SampleTimeChanged?.Invoke(this, EventArgs.Empty);
    }

    partial void OnPreTriggerChanged(ushort value)
    {
        PreTriggerStepperModel.Value = value;
        PreTriggerCursorRelativePostition = PreTrigger / 100.0;
    }

    /// <summary>
    /// The multiply truncates toward zero; for example, 0.257 becomes 25.
    /// </summary>
    partial void OnPreTriggerCursorRelativePostitionChanged(double value)
    {
        PreTrigger = (ushort)(value * 100.0);
    }

    /// <summary>
    /// The event is raised before the stepper is updated. In triggered mode the chart X axis is set
    /// to span the whole capture duration.
    /// </summary>
    partial void OnSampleTimeChanged(ushort value)
    {
        SampleTimeChanged?.Invoke(this, EventArgs.Empty);
        SampleTimeStepperModel.Value = value;
        if (!IsContinuousCapture)
        {
            _chartManager.SetXRange(TimeSpan.Zero, GetTriggerDuration());
        }
    }

    /// <summary>
    /// Generation 3 always shows sample time and trigger options, and shows pre-trigger only when
    /// triggered. Generation 2 shows the mode selector and hides channel and parameter triggers.
    /// Generation 1 only hides the panel and leaves the flags as they were.
    /// </summary>
    partial void OnScopeGenerationChanged(int value)
    {
        if (value == 3)
        {
            ShowSampleTime = true;
            ShowPreTrigger = !IsContinuousCapture;
            ShowTriggerOptions = true;
            IsVisible = true;
        }
        else if (value == 2)
        {
            ShowChannelTriggers = false;
            ShowAvailableParameters = false;
            ShowMode = true;
            IsVisible = true;
            ShowSampleTime = !IsContinuousCapture;
            ShowPreTrigger = !IsContinuousCapture;
            ShowTriggerOptions = !IsContinuousCapture;
        }
        else if (value == 1)
        {
            IsVisible = false;
        }
    }

    partial void OnSelectedChannelChanged(byte value)
    {
        UpdateTriggerLevelUsingChannel(value);
    }

    partial void OnSelectedParameterChanged(IParameter? value)
    {
        UpdateTriggerLevelUsingParameter(value);
    }

    /// <summary>
    /// Only generation 3 offers channel triggers, and only generation 2 offers trips. The default
    /// pre-trigger is 10% for channel and digital-input triggers, 90% for trips and 50% otherwise.
    /// The channel or parameter bounds are then re-applied, because the selection itself may not
    /// have changed.
    /// </summary>
    partial void OnSelectedTriggerOptionChanged(TriggerOption? value)
    {
        if (value == null)
        {
            return;
        }

        if (ScopeGeneration == 3)
        {
            ShowChannelTriggers = value.OptionValue == TriggerOption.Option.Channel;
            ShowAvailableTrips = false;
        }
        else if (ScopeGeneration == 2)
        {
            ShowChannelTriggers = false;
            ShowAvailableTrips = value.OptionValue == TriggerOption.Option.Trips;
        }

        ShowAvailableParameters = value.OptionValue == TriggerOption.Option.Parameter;
        ShowAvailableDigitalInputs = value.OptionValue == TriggerOption.Option.DigitalInput;
        ShowEdge = value.OptionValue is TriggerOption.Option.Channel
            or TriggerOption.Option.DigitalInput
            or TriggerOption.Option.Parameter;
        ShowTriggerLevel = value.OptionValue is TriggerOption.Option.Channel or TriggerOption.Option.Parameter;

        if (value.OptionValue is TriggerOption.Option.Channel or TriggerOption.Option.DigitalInput)
        {
            PreTrigger = 10;
        }
        else if (value.OptionValue == TriggerOption.Option.Trips)
        {
            PreTrigger = 90;
        }
        else
        {
            PreTrigger = 50;
        }

        switch (value.OptionValue)
        {
            // Force channel update
            case TriggerOption.Option.Channel:
                InvokeChannelUpdate();
                break;
            // Force parameter update
            case TriggerOption.Option.Parameter:
                UpdateTriggerLevelUsingParameter(SelectedParameter);
                break;
        }
    }

    partial void OnTriggerLevelChanged(double value)
    {
        // Keeps the stepper in step when the level is set from code, such as by SetOperation or a
        // bounds reset.
        TriggerLevelStepperModel.Value = value;
    }


    /// <summary>
    /// Lists are copied, so later edits here do not change the returned operation. A missing trip
    /// is stored as code 0. The trigger level is scaled by ten and truncated; for example, 12.34
    /// becomes 123.
    /// </summary>
    public ScopeOperation GetOperation()
    {
        return new ScopeOperation
        {
            IsContinuousCapture = IsContinuousCapture,
            IsRisingEdge = IsRisingEdge,
            PreTrigger = PreTrigger,
            SampleTime = SampleTime,
            ScopeGeneration = ScopeGeneration,
            SelectedChannel = SelectedChannel,
            SelectedDigitalInput = SelectedDigitalInput,
            SelectedParameter = SelectedParameter,
            SelectedTriggerOption = SelectedTriggerOption,
            SelectedTrip = (byte)(SelectedTrip?.Code ?? 0),
            TriggerLevel = (int)(TriggerLevel * 10),
            ChannelTrigger = ChannelTrigger.ToList(),
            AvailableParameters = AvailableParameters.ToList(),
            AvailableTrips = AvailableTrips.ToList(),
            AvailableDigitalInputs = AvailableDigitalInputs.ToList(),
        };
    }

    /// <summary>
    /// The order matters. The collections are filled first so the trip and digital-input lookups
    /// can match. The mode is set before the generation, whose hook reads it. The trigger option is
    /// set after the generation, and its default pre-trigger and level reset are then overwritten
    /// by the stored pre-trigger and level. The explicit notifications at the end re-raise changes
    /// that the generated setters skip when a value is unchanged.
    /// </summary>
    public void SetOperation(ScopeOperation operation)
    {
        SetCollection(TriggerOptions, operation.TriggerOptions);
        SetCollection(ChannelTrigger, operation.ChannelTrigger);
        SetCollection(AvailableParameters, operation.AvailableParameters);
        SetCollection(AvailableTrips, operation.AvailableTrips);
        SetCollection(AvailableDigitalInputs, operation.AvailableDigitalInputs);
        IsContinuousCapture = operation.IsContinuousCapture;
        IsRisingEdge = operation.IsRisingEdge;
        SampleTime = (ushort)operation.SampleTime;
        ScopeGeneration = operation.ScopeGeneration;
        SelectedChannel = operation.SelectedChannel;
        // An input that is not in the available list falls back to input 1.
        SelectedDigitalInput =
            AvailableDigitalInputs.FirstOrDefault(di => di == operation.SelectedDigitalInput, (byte)1);
        SelectedParameter = operation.SelectedParameter;
        SelectedTriggerOption = operation.SelectedTriggerOption;
        // Falls back to the first trip, or to none when the drive offers no trips.
        SelectedTrip = AvailableTrips.FirstOrDefault(t => t.Code == operation.SelectedTrip, AvailableTrips.FirstOrDefault());
        // Reverses the ×10 scaling; for example, 123 becomes 12.3.
        TriggerLevel = operation.TriggerLevel / 10.0;
        PreTrigger = operation.PreTrigger;
        OnPropertyChanged(nameof(SelectedDigitalInput));
        OnPropertyChanged(nameof(SelectedParameter));
        OnPropertyChanged(nameof(SelectedTriggerOption));
        OnPropertyChanged(nameof(SelectedTrip));
        OnPropertyChanged(nameof(SelectedChannel));
        OnPropertyChanged(nameof(SampleTime));
    }

    /// <summary>
    /// Replaces the contents of the same collection instance, so existing bindings keep the
    /// collection they were given.
    /// </summary>
    private void SetCollection<T>(ICollection<T> collection, IEnumerable<T> newItems)
    {
        collection.Clear();
        foreach (var item in newItems)
        {
            collection.Add(item);
        }
    }
}
