/*
 * Draws an indicator light whose fill follows State: the off colour, the on colour, or a flash
 * between the on colour and a half-brightness copy of it. Every instance shares one static
 * DispatcherTimer that ticks every 500 ms; an instance subscribes OnTimerTick when it is loaded
 * and removes it on unload or Dispose. State changes set the fill at once and set or clear
 * _isFlashing, and the tick handler then alternates the fill only while that flag is set. Each
 * change of fill in this class is applied to both LedEllipse and SquareLed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for Led.xaml
/// </summary>
public partial class Led : IDisposable
{
    public enum States
    {
        Off,
        On,
        Flashing
    }

    public static readonly DependencyProperty IsSquareProperty = DependencyProperty.Register(
        nameof(IsSquare),
        typeof(bool),
        typeof(Led),
        new PropertyMetadata(false)
    );

    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State),
        typeof(States),
        typeof(Led),
        new PropertyMetadata(States.Off, StatePropertyChanged));

    public static readonly DependencyProperty LedColorProperty = DependencyProperty.Register(
        nameof(LedColor),
        typeof(SolidColorBrush),
        typeof(Led),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 255, 0)), LedColorPropertyChanged)
    );

    public static readonly DependencyProperty LedOffColorProperty = DependencyProperty.Register(
        nameof(LedOffColor),
        typeof(SolidColorBrush),
        typeof(Led),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(128, 128, 128)), LedOffColorPropertyChanged)
    );

    /// <summary>
    /// Milliseconds per tick; one flash cycle takes two ticks, for example 500 ms lit and 500 ms
    /// dim.
    /// </summary>
    private const int TimerTick = 500;
    private static readonly DispatcherTimer Timer = new();

    /// <summary>
    /// Static, so only the first constructed Led configures and starts the timer; Unloaded and
    /// Dispose only unhook handlers and leave it running.
    /// </summary>
    private static bool _timerRunning;

    /// <summary>
    /// Matches the default on colour halved: 255 * 0.5 = 127.5, which truncates to 127.
    /// </summary>
    private SolidColorBrush _flashingLedOffColor = new SolidColorBrush(Color.FromRgb(0, 127, 0));
    /// <summary>
    /// Written only by StatePropertyChanged; OnTimerTick does nothing while it is false.
    /// </summary>
    private bool _isFlashing;

    /// <summary>
    /// Flash phase, flipped on each tick only while flashing; it is not reset when State changes.
    /// </summary>
    private bool _isOn;

    public Led()
    {
        InitializeComponent();

        // The fill is set by hand because State starts at its default Off, and the change callback
        // does not fire for a default value.
        LedEllipse.Fill = SquareLed.Fill = LedOffColor;

        // Each instance hooks the shared timer while loaded and unhooks when unloaded or disposed.
        Loaded += (_, _) =>
        {
            // Removing first keeps a single subscription if Loaded fires more than once; two
            // handlers would flip the phase twice per tick and leave the light on one colour.
            Timer.Tick -= OnTimerTick;
            Timer.Tick += OnTimerTick;
        };
        Unloaded += (_, _) => Timer.Tick -= OnTimerTick;

        if (_timerRunning) return;

        lock (Timer)
        {
            Timer.Interval = TimeSpan.FromMilliseconds(TimerTick);
            Timer.Start();
            _timerRunning = true;
        }
    }

    public bool IsSquare
    {
        get => (bool)GetValue(IsSquareProperty);
        set => SetValue(IsSquareProperty, value);
    }

    public SolidColorBrush LedColor
    {
        get => (SolidColorBrush)GetValue(LedColorProperty);
        // Bindings and styles skip this setter, so LedColorPropertyChanged also recomputes the dim
        // colour; this line repeats that work for assignments made from code.
        set
        {
            SetValue(LedColorProperty, value);
            _flashingLedOffColor = CreateFlashingOffColor(value.Color);
        }
    }

    public SolidColorBrush LedOffColor
    {
        get => (SolidColorBrush)GetValue(LedOffColorProperty);
        set => SetValue(LedOffColorProperty, value);
    }

    public States State
    {
        get => (States)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public void Dispose()
    {
        Timer.Tick -= OnTimerTick;
    }

    /// <summary>
    /// Halves each channel and truncates: (200, 100, 51) becomes (100, 50, 25). FromRgb makes the
    /// result fully opaque whatever the alpha of the input.
    /// </summary>
    private static SolidColorBrush CreateFlashingOffColor(Color baseColor)
    {
        return new SolidColorBrush(Color.FromRgb((byte)(baseColor.R * 0.5), (byte)(baseColor.G * 0.5),
            (byte)(baseColor.B * 0.5)));
    }

    /// <summary>
    /// Only a SolidColorBrush updates the dim colour; a null value leaves the previous one in
    /// place.
    /// </summary>
    private static void LedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Led led && e.NewValue is SolidColorBrush brush)
            led._flashingLedOffColor = CreateFlashingOffColor(brush.Color);
    }

    private static void LedOffColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Led led) return;


        // Change off LED color immediately
        led.LedEllipse.Fill = led.SquareLed.Fill = e.NewValue as SolidColorBrush;
    }

    /// <summary>
    /// Flashing begins on the lit colour, and because _isOn keeps its last value, the first tick
    /// either dims the light or paints the lit colour again.
    /// </summary>
    private static void StatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Led led) return;


        switch (e.NewValue)
        {
            case States.Off:
                led._isFlashing = false;
                led.LedEllipse.Fill = led.SquareLed.Fill = led.LedOffColor;
                break;
            case States.On:
                led._isFlashing = false;
                led.LedEllipse.Fill = led.SquareLed.Fill = led.LedColor;
                break;
            case States.Flashing:
                led._isFlashing = true;
                led.LedEllipse.Fill = led.SquareLed.Fill = led.LedColor;
                break;
            default:
                // Reached only by an integer cast to States that is not one of the three named
                // values.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// _isOn true means the light is lit now, so this tick paints the dim colour, and the reverse.
    /// </summary>
    private void OnTimerTick(object? sender, EventArgs eventArguments)
    {
        if (!_isFlashing) return;

        LedEllipse.Fill = SquareLed.Fill = _isOn ? _flashingLedOffColor : LedColor;

        _isOn = !_isOn;
    }
}
