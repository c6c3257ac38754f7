/*
 * Holds three properties for an online toggle: a state typed as Led.States that defaults to Off,
 * and on and off texts that default to null. The class itself only stores these values.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace IxviVelStudio2.UserControls;

public partial class OnlineButton
{
    public static readonly DependencyProperty OnTextProperty = DependencyProperty.Register(
        nameof(OnText),
        typeof(string),
        typeof(OnlineButton),
        new PropertyMetadata(null)
    );

    /// <summary>
    /// Reuses Led.States, so a state value can pass between this control and a Led without
    /// conversion.
    /// </summary>
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State),
        typeof(Led.States),
        typeof(OnlineButton),
        new PropertyMetadata(Led.States.Off)
    );

    public static readonly DependencyProperty OffTextProperty = DependencyProperty.Register(
        nameof(OffText),
        typeof(string),
        typeof(OnlineButton),
        new PropertyMetadata(null)
    );

    public OnlineButton()
    {
        InitializeComponent();
    }

    public Led.States State
    {
        get => (Led.States)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public string OnText
    {
        get => (string)GetValue(OnTextProperty);
        set => SetValue(OnTextProperty, value);
    }

    public string OffText
    {
        get => (string)GetValue(OffTextProperty);
        set => SetValue(OffTextProperty, value);
    }
}
