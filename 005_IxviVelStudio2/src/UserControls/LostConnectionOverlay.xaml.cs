/*
 * An overlay that carries reconnect and go-offline commands and plays the system exclamation sound
 * 250 ms after it becomes visible. A static flag shared by all instances allows one sound per
 * showing: it is set when the sound is scheduled and cleared when Visibility is no longer Visible.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace IxviVelStudio2.UserControls;

public partial class LostConnectionOverlay
{
    public static readonly DependencyProperty ReconnectCommandProperty = DependencyProperty.Register(
        nameof(ReconnectCommand),
        typeof(ICommand),
        typeof(LostConnectionOverlay),
        new PropertyMetadata(null)
    );

    public static readonly DependencyProperty GoOfflineCommandProperty = DependencyProperty.Register(
        nameof(GoOfflineCommand),
        typeof(ICommand),
        typeof(LostConnectionOverlay),
        new PropertyMetadata(null)
    );

    /// <summary>
    /// Static, so while any overlay has a sound pending or already played, showing another instance
    /// stays silent.
    /// </summary>
    private static bool _ranNudge = false;

    public LostConnectionOverlay()
    {
        InitializeComponent();
        Loaded += LostConnectionOverlay_Loaded;
    }

    public ICommand? ReconnectCommand
    {
        get { return GetValue(ReconnectCommandProperty) as ICommand; }
        set { SetValue(ReconnectCommandProperty, value); }
    }

    public ICommand? GoOfflineCommand
    {
        get { return GetValue(GoOfflineCommandProperty) as ICommand; }
        set { SetValue(GoOfflineCommandProperty, value); }
    }

    /// <summary>
    /// The handler is attached only after load, so visibility changes before the first Loaded play
    /// nothing; each further Loaded adds another handler, and _ranNudge keeps these repeats to a
    /// single sound.
    /// </summary>
    private void LostConnectionOverlay_Loaded(object sender, RoutedEventArgs e)
    {
        IsVisibleChanged += UserControl_IsVisibleChanged;
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (Visibility == Visibility.Visible)
        {
            if (_ranNudge) return;
            _ranNudge = true;

            // A one-shot timer that stops itself on its first tick, so the sound plays once after
            // the delay.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                SystemSounds.Exclamation.Play();
            };
            timer.Start();
        }
        else
        {
            _ranNudge = false;
        }
    }
}
