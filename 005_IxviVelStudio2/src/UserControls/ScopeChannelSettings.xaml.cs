/*
 * Toggle button that opens a popup for a ScopeTraceModel, and the assigned model also becomes the
 * DataContext. Closing the popup unchecks the button and starts a timer of BindingDelay
 * milliseconds. A click while that timer runs is undone instead of reopening the popup, so a click
 * that arrives just as the popup closes can't reopen it at once.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Models;
using System.Windows.Markup;

namespace IxviVelStudio2.UserControls;

public partial class ScopeChannelSettings : UserControl, IComponentConnector
{
    private readonly System.Timers.Timer _toggleDebounce = new();

    public ScopeChannelSettings()
    {
        _toggleDebounce.Interval = Application.Current.GetResource<int>("BindingDelay");
        _toggleDebounce.Elapsed += ToggleDebounce_Elapsed;
        InitializeComponent();
    }

    public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model",
        typeof(ScopeTraceModel),
        typeof(ScopeChannelSettings),
        new PropertyMetadata(ModelPropertyChangedCallback));

    public ScopeTraceModel Model
    {
        get => (ScopeTraceModel)GetValue(ModelProperty);
        set => SetValue(ModelProperty, value);
    }

    private static void ModelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ScopeChannelSettings control)
        {
            // The DataContext follows the Model, so the control's bindings resolve against it.
            control.DataContext = e.NewValue;
        }
    }

    private void ToggleDebounce_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // Stopping on the first tick makes the timer one-shot; Enabled turns false and the toggle
        // can open the popup again.
        _toggleDebounce.Stop();
    }

    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        if (_toggleDebounce.Enabled == false)
        {
            _toggleDebounce.Stop();
            Popup.IsOpen = ToggleButton.IsChecked.GetValueOrDefault();
        }
        else
        {
            ToggleButton.IsChecked = false;
        }
    }

    private void Popup_Closed(object? sender, EventArgs e)
    {
        ToggleButton.IsChecked = false;
        _toggleDebounce.Start();
    }
}
