/*
 * Displays a value between a minimum and a maximum as a percentage fill plus three text labels.
 * The Minimum, Maximum and Value dependency properties feed change callbacks, and each callback
 * passes its new number to a matching Update method. That method recomputes GaugeValue from the
 * new number and the other two current properties, then reformats its own label with the Units
 * suffix. A Units change reruns all three updates so every label picks up the new suffix. The
 * toolkit-generated observable properties raise change notifications that the XAML can bind to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for Gauge.xaml
/// </summary>
[ObservableObject]
public partial class Gauge : UserControl
{
    /// <summary>
    /// Percent of the way from Minimum to Maximum. It is not clamped, so a Value outside the range
    /// gives a result below 0 or above 100.
    /// </summary>
    [ObservableProperty] private double _gaugeValue;

    [ObservableProperty] private string _max = string.Empty;
    [ObservableProperty] private string _min = string.Empty;
    /// <summary>
    /// The labels stay empty until the matching property changes, because the registered defaults
    /// never fire a change callback.
    /// </summary>
    [ObservableProperty] private string _val = string.Empty;

    public Gauge()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public Brush GaugeColour
    {
        get => (Brush)GetValue(GaugeColourProperty);
        set => SetValue(GaugeColourProperty, value);
    }

    public Brush GaugeBackgroundColour
    {
        get => (Brush)GetValue(GaugeBackGroundColourProperty);
        set => SetValue(GaugeBackGroundColourProperty, value);
    }

    public string Units
    {
        get => (string)GetValue(UnitsProperty);
        set => SetValue(UnitsProperty, value);
    }


    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        // Rounding happens only through this CLR setter. Bindings, styles and direct SetValue
        // calls write the dependency property without going through it.
        set => SetValue(MinimumProperty, Math.Round(value, 2));
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, Math.Round(value, 2));
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, Math.Round(value, 2));
    }

    public static readonly DependencyProperty UnitsProperty =
        DependencyProperty.Register(nameof(Units), typeof(string), typeof(Gauge),
            new PropertyMetadata(UnitsPropertyChanged));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(Gauge));

    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty
            .Register(nameof(Minimum), typeof(double), typeof(Gauge), new PropertyMetadata(0.0, MinimumPropertyChanged)
            );

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty
            .Register(nameof(Maximum), typeof(double), typeof(Gauge), new PropertyMetadata(100.0, MaximumPropertyChanged)
            );

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty
            .Register(nameof(Value), typeof(double), typeof(Gauge), new PropertyMetadata(100.0, ValuePropertyChanged)
            );

    public static readonly DependencyProperty GaugeColourProperty =
        DependencyProperty.Register(nameof(GaugeColour), typeof(Brush), typeof(Gauge),
            new PropertyMetadata(Brushes.Green));

    public static readonly DependencyProperty GaugeBackGroundColourProperty =
        DependencyProperty.Register(nameof(GaugeBackgroundColour), typeof(Brush), typeof(Gauge),
            new PropertyMetadata(Brushes.DarkGray));


    /// <summary>
    /// The new unit text is not read from e. The callback re-runs all three updates, which read
    /// Units back from the property.
    /// </summary>
    private static void UnitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Gauge gauge)
        {
            gauge.UpdateMinimum(gauge.Minimum);
            gauge.UpdateMaximum(gauge.Maximum);
            gauge.UpdateValue(gauge.Value);
        }
    }

    private static void MinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Gauge gauge) gauge.UpdateMinimum((double)e.NewValue);
    }

    private static void MaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Gauge gauge) gauge.UpdateMaximum((double)e.NewValue);
    }

    private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Gauge gauge) gauge.UpdateValue((double)e.NewValue);
    }

    private void UpdateMinimum(double min)
    {
        // The new minimum is passed in, while Maximum and Value are read from their current
        // property values.
        GaugeValue = CalculateGaugeValue(Maximum, min, Value);
        // The "0.##" format drops trailing zeros, so 12.50 with Units "%" becomes "12.5%".
        Min = $"{min:0.##}{Units}";
    }

    private void UpdateMaximum(double max)
    {
        GaugeValue = CalculateGaugeValue(max, Minimum, Value);
        Max = $"{max:0.##}{Units}";
    }

    private void UpdateValue(double value)
    {
        GaugeValue = CalculateGaugeValue(Maximum, Minimum, value);
        Val = $"{value:0.##}{Units}";
    }

    private double CalculateGaugeValue(double max, double min, double value)
    {
        // The range is divided by 100 so that the division below yields a percentage. For example,
        // min 10, max 20 and value 15 give a range of 0.1 and a result of (15 - 10) / 0.1 = 50.
        var range = (max - min) / 100;
        // When Minimum equals Maximum, the division would give infinity or NaN, so 0 is returned
        // instead.
        if (Math.Abs(range) < 1e-15) return 0;
        return (value - min) / range;
    }
}
