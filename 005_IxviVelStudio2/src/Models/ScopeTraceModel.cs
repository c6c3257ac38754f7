/*
 * Holds the display settings of one scope trace (selected channel, scale, offset, colour and
 * visibility flags) and turns scale and offset into the y-axis range the chart shows. Two stepper
 * models mirror Scaling and Offset in both directions, with _preventScalingEvent and
 * _preventOffsetEvent stopping a write from echoing back. Setting changes raise MetaDataChanged
 * unless _blockMetaDataChangedEvent is set, which SetMetaData uses to apply saved settings
 * silently and WrapChangedEventBlocker uses to fold a batch of changes into one event. GetMetaData
 * and SetMetaData convert to and from ChannelMetaData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Messages;
using BelsaBex.Ots.IxviVel.DriveFiles;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using SciChart.Data.Model;
using SciChart.Drawing.VisualXcceleratorRasterizer;

namespace IxviVelStudio2.Models;

[DebuggerDisplay("IsUsed = {IsUsed}, Channel = {SelectedChannel?.Name}")]
public partial class ScopeTraceModel : ObservableObject
{
    private readonly IMessageService _messageService;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RangeToShow))]
    private bool _autoScaling;

    [ObservableProperty]
    private ObservableCollection<IScopeChannel>? _channels;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Colour))]
    private Brush _colourBrush;

    [ObservableProperty]
    private bool _hide;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RangeToShow))]
    private double _offset;

    /// <summary>
    /// True while this class writes OffsetStepperModel.Value itself, so
    /// OffsetStepperModel_ValueChanged and OnOffsetChanged skip their echo.
    /// </summary>
    private bool _preventOffsetEvent;

    /// <summary>
    /// True while UpdateScaling writes ScaleStepperModel.Value, so ScaleStepperModel_ValueChanged
    /// and OnScalingChanged skip their echo.
    /// </summary>
    private bool _preventScalingEvent;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RangeToShow))]
    [NotifyPropertyChangedFor(nameof(ScalingString))]
    private double _scaling;

    private IScopeChannel? _selectedChannel;

    [ObservableProperty]
    private bool _showYAxis;

    /// <summary>
    /// While true, RaiseMetaDatChanged does nothing.
    /// </summary>
    private bool _blockMetaDataChangedEvent;
    private bool _isDataInSeries;

    public ScopeTraceModel(IMessageService messageService, IDrive drive)
    {
        Drive = drive;
        _messageService = messageService;

        OffsetStepperModel.ValueChanged += OffsetStepperModel_ValueChanged;
        ScaleStepperModel.ValueChanged += ScaleStepperModel_ValueChanged;
        WeakReferenceMessenger.Default.Register<ScopeIsDataInSeriesChangedMessage>(this, ScopeisDataInSeriesChangedMessageHandler);
    }

    public IDrive Drive { get; }

    /// <summary>
    /// Shows up to three decimals followed by the units, e.g. Scaling 1.23456 with units "V" gives
    /// "1.235V/div".
    /// </summary>
    public string ScalingString => $"{Scaling:0.###}{Units}/div";

    public IScopeChannel? SelectedChannel
    {
        get => _selectedChannel;
        // Hand-written so that a real change goes through OnSelectedChannelChanging, which stores
        // the field and raises the notifications via RefreshProperties; equal values do nothing.
        set
        {
            if (!EqualityComparer<IScopeChannel?>.Default.Equals(_selectedChannel, value))
            {
                OnSelectedChannelChanging(_selectedChannel, value);
            }
        }
    }

    [ObservableProperty]
    private bool _canChangeChannel = true;

    [ObservableProperty]
    private bool _showChannelControl = true;

    [ObservableProperty]
    private bool _showZeroLine = true;

    [ObservableProperty]
    private string _value = string.Empty;

    public DoubleStepperControlModel OffsetStepperModel { get; set; } = new(0d, 0.5d, -32768d, 32767d, 1u);

    /// <summary>
    /// Scale steps follow a 1-2-5 sequence; the 0 entry is never kept as Scaling, because
    /// ScaleStepperModel_ValueChanged puts a nonzero value back.
    /// </summary>
    public NonLinearStepsDoubleStepperControlModel ScaleStepperModel { get; set; } = new(
        0d,
        [0d, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1e+06, 2e+06, 5e+06, 1e+07, 2e+07, 5e+07, 1e+08, 2e+08, 5e+08, 1e+09],
        false)
    {
        DecimalPlaces = 3
    };

    public string YId { get; set; } = string.Empty;

    /// <summary>
    /// Ignores data meant for another parameter id or bit. The flag makes the seven writes below
    /// raise no MetaDataChanged; Scaling and Offset still update their steppers, because
    /// WrapChangedEventBlocker just runs its action when already blocked.
    /// </summary>
    public void SetMetaData(ChannelMetaData data)
    {
        try
        {
            if (SelectedChannel == null)
            {
                return;
            }

            if (SelectedChannel.Id != data.Parameter)
            {
                return;
            }

            if (SelectedChannel.Bit != data.Bit)
            {
                return;
            }

            _blockMetaDataChangedEvent = true;
            Scaling = data.Scaling;
            Offset = data.Offset;
            ColourBrush = new SolidColorBrush(data.Colour.ToColor());
            ShowYAxis = data.ShowYAxis;
            ShowZeroLine = data.ShowZeroLine;
            AutoScaling = data.EnabledAutoScaling;
            Hide = !data.IsVisible;
        }
        finally
        {
            _blockMetaDataChangedEvent = false;
        }
    }

    /// <summary>
    /// Returns null when no channel is selected. Scaling and Offset are narrowed to float, and
    /// ColourBrush must be a SolidColorBrush here, unlike Colour, which falls back to Transparent.
    /// </summary>
    public ChannelMetaData? GetMetaData()
    {
        if (SelectedChannel == null)
        {
            return null;
        }

        return new ChannelMetaData
        {
            ChannelIndex = SelectedChannel.Index,
            Bit = SelectedChannel.Bit,
            Scaling = (float)Scaling,
            Offset = (float)Offset,
            Colour = ((SolidColorBrush)ColourBrush).Color.ToArgb(),
            ShowYAxis = ShowYAxis,
            ShowZeroLine = ShowZeroLine,
            EnabledAutoScaling = AutoScaling,
            IsVisible = !Hide,
        };
    }

    public event EventHandler? MetaDataChanged;

    private void RaiseMetaDatChanged()
    {
        if (_blockMetaDataChangedEvent)
        {
            return;
        }

        MetaDataChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ScopeisDataInSeriesChangedMessageHandler(object recipient, ScopeIsDataInSeriesChangedMessage message)
    {
        _isDataInSeries = message.IsDataInSeries;
    }

    public event EventHandler? SelectedChannelChanged;

    /// <summary>
    /// Reads and writes the flag on the selected channel object itself; reads false and ignores
    /// writes when no channel is selected, and raises no MetaDataChanged.
    /// </summary>
    public bool ForceChannelToBeSigned
    {
        get => SelectedChannel != null && SelectedChannel.ForceValueToBeSigned;
        set
        {
            if (SelectedChannel == null)
            {
                return;
            }

            if (value == SelectedChannel.ForceValueToBeSigned)
            {
                return;
            }

            SelectedChannel.ForceValueToBeSigned = value;
            OnPropertyChanged();
        }
    }

    public string ScaleHeader
    {
        get
        {
            // With no units the header reads "Scale (unit / div)".
            var units = string.IsNullOrEmpty(Units)
                ? "unit"
                : Units;

            return $"Scale ({units} / div)";
        }
    }

    public string Units => SelectedChannel?.Units ?? string.Empty;

    public bool IsUsed
    {
        // Index 0 is treated as the "off" entry, so a trace with it or no channel counts as
        // unused.
        get => SelectedChannel != null && SelectedChannel.Index > 0;
    }

    public Color Colour
    {
        get
        {
            if (ColourBrush is SolidColorBrush colourBrush)
            {
                return colourBrush.Color;
            }
            return Colors.Transparent;
        }
    }

    /// <summary>
    /// The window spans ten divisions and Offset is counted in divisions. Scaling 2 and Offset 3
    /// give high 20 and base 6, so the range is -6 to 14; Offset 0 gives 0 to 20.
    /// </summary>
    public DoubleRange RangeToShow
    {
        get
        {
            var high = Scaling * 10;
            var base_ = Offset * Scaling;
            return new DoubleRange(-base_, high - base_);
        }
    }

    private void ScaleStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        if (_preventScalingEvent)
        {
            return;
        }

        var value = ScaleStepperModel.Value;
        // A zero from the stepper is refused: the stepper is set back to the current Scaling, or
        // to 1 when Scaling is itself zero.
        if (value != 0)
        {
            Scaling = value;
        }
        else
        {
            ScaleStepperModel.Value = Scaling != 0 ? Scaling : 1;
        }
    }

    private void OffsetStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        if (_preventOffsetEvent)
        {
            return;
        }
        Offset = OffsetStepperModel.Value;
    }

    /// <summary>
    /// When already blocked, the action joins the outer batch and raises nothing. Otherwise events
    /// are blocked during the action and exactly one MetaDataChanged is raised afterwards, from the
    /// finally block, even if the action throws.
    /// </summary>
    private void WrapChangedEventBlocker(Action action)
    {
        if (_blockMetaDataChangedEvent)
        {
            action();
            return;
        }

        try
        {
            _blockMetaDataChangedEvent = true;
            action();
        }
        finally
        {
            _blockMetaDataChangedEvent = false;
            RaiseMetaDatChanged();
        }
    }


    public void UpdateOffSet(double offset)
    {
        // Writes the backing field, so OnOffsetChanged does not run and RangeToShow is not
        // notified; only Offset and MetaDataChanged are raised.
        _offset = offset;
        OnPropertyChanged(nameof(Offset));
        RaiseMetaDatChanged();

        // Syncs the stepper without its ValueChanged writing Offset back.
        _preventOffsetEvent = true;
        OffsetStepperModel.Value = offset;
        _preventOffsetEvent = false;
    }

    /// <summary>
    /// Same as UpdateOffSet, but also tells the chart that RangeToShow changed.
    /// </summary>
    public void UpdateOffsetAndRange(double offset)
    {
        _offset = offset;
        OnPropertyChanged(nameof(Offset));
        OnPropertyChanged(nameof(RangeToShow));
        RaiseMetaDatChanged();

        _preventOffsetEvent = true;
        OffsetStepperModel.Value = offset;
        _preventOffsetEvent = false;
    }

    public void UpdateScaling(double scaling)
    {
        // Bypasses the generated setter, so OnScalingChanged does not run and no RangeToShow or
        // ScalingString notification is raised.
        _scaling = scaling;
        OnPropertyChanged(nameof(Scaling));
        RaiseMetaDatChanged();

        _preventScalingEvent = true;
        ScaleStepperModel.Value = scaling;
        _preventScalingEvent = false;
    }


    private void OnSelectedChannelChanging(IScopeChannel? oldValue, IScopeChannel? newValue)
    {
        WrapChangedEventBlocker(() =>
        {
            if (newValue != null)
            {
                // Setting the stepper first lets ScaleStepperModel_ValueChanged adopt the
                // channel's scale; a null channel keeps the current scale. All of this sits inside
                // one blocked batch, so MetaDataChanged fires once at the end.
                ScaleStepperModel.Value = newValue.Scale;
            }

            // Assigned before SelectedChannelChanged so its handlers see the new channel.
            _selectedChannel = newValue;
            ClearValue();
            SelectedChannelChanged?.Invoke(this, EventArgs.Empty);
            RefreshProperties();
        });
    }

    /// <summary>
    /// Notifies every property derived from the selected channel.
    /// </summary>
    public void RefreshProperties()
    {
        OnPropertyChanged(nameof(SelectedChannel));
        OnPropertyChanged(nameof(Units));
        OnPropertyChanged(nameof(IsUsed));
        OnPropertyChanged(nameof(ScaleHeader));
        OnPropertyChanged(nameof(ForceChannelToBeSigned));
    }

    [RelayCommand]
    private void ChangeColour()
    {
        // Uses the Windows Forms dialog and copies its ARGB into a WPF colour; the new brush
        // raises MetaDataChanged via OnColourBrushChanged. Cancelling leaves the colour unchanged.
        ColorDialog colorDialog = new ColorDialog();
        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            var color = colorDialog.Color;
            ColourBrush = new SolidColorBrush(Color.FromArgb(color.A, color.R,
                                                             color.G, color.B));
        }

    }

    [RelayCommand]
    private void ResetChannelSelection()
    {
        if (CanChangeChannel)
        {
            // The outer block absorbs the nested batch in OnSelectedChannelChanging, so the reset
            // raises one MetaDataChanged.
            WrapChangedEventBlocker(() =>
            {
                Log.LogInformation("Setting channel to off");
                SelectedChannel = Channels?.FirstOrDefault(); //off index 0
            });
        }
    }

    partial void OnShowZeroLineChanged(bool value)
    {
        RaiseMetaDatChanged();
    }

    partial void OnOffsetChanged(double value)
    {
        // When the stepper is the source, it already holds the value.
        if (_preventOffsetEvent)
        {
            return;
        }
        // Copies the new Offset into the stepper. Its echo writes the same value back to Offset,
        // which the generated setter treats as no change, so the loop stops there.
        WrapChangedEventBlocker(() =>
        {
            OffsetStepperModel.Value = Offset;
        });
    }

    partial void OnAutoScalingChanged(bool value)
    {
        RaiseMetaDatChanged();
    }

    partial void OnHideChanged(bool value)
    {
        RaiseMetaDatChanged();
    }

    partial void OnShowYAxisChanged(bool value)
    {
        RaiseMetaDatChanged();
    }

    partial void OnColourBrushChanged(Brush value)
    {
        RaiseMetaDatChanged();
    }

    partial void OnScalingChanged(double value)
    {
        if (_preventScalingEvent)
        {
            return;
        }
        // Same round trip as for Offset; one MetaDataChanged is raised unless a batch is already
        // open.
        WrapChangedEventBlocker(() => { ScaleStepperModel.Value = Scaling; });
    }

    private void ClearValue()
    {
        Value = string.Empty;
    }

    private static readonly ILogger Log = LogFactoryManager.CreateLogger<ScopeTraceModel>();

    partial void OnChannelsChanged(ObservableCollection<IScopeChannel>? value)
    {
        WrapChangedEventBlocker(() =>
        {
            // A non-empty list must contain an entry with Index 0, or First throws; a null or
            // empty list keeps the current selection.
            if (Channels?.Any() == true)
            {
                SelectedChannel = Channels.First(c => c.Index == 0);
            }

            ClearValue();
            OnPropertyChanged(nameof(ForceChannelToBeSigned));
        });
    }
}
