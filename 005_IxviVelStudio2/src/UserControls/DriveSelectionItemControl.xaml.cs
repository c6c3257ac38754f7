/*
 * A WPF item control shows one drive's status text, a comms LED and an online/offline button, and
 * lets the user switch the drive online or offline, reconnect it, or open its dashboard. Assigning
 * DriveView moves the event subscriptions from the old drive to the new one, fetches the
 * dispatcher service from the view's services, and pushes the current status and mode into the UI.
 * Both drive event handlers go through that dispatcher's Invoke before touching any element.
 * AllowLaunch controls the options expander, the context menu and double-click launching.
 */
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Strings;
using Serilog;
using Serilog.Context;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ControlAppearance = Wpf.Ui.Controls.ControlAppearance;

namespace IxviVelStudio2.UserControls {
    /// <summary>
    /// Interaction logic for DriveSelectionItemControl.xaml
    /// </summary>
    public partial class DriveSelectionItemControl : UserControl {
        /// <summary>
        /// Stays null until DriveView is first assigned; the drive handlers use it, and they are
        /// only subscribed after it is set.
        /// </summary>
        private IDispatcherService _dispatcher;
        /// <summary>
        /// Starts as Offline, so the first SetMode(Offline) returns early and the button and LED
        /// keep the look defined in XAML.
        /// </summary>
        private OnlineMode _currentOnlineMode = OnlineMode.Offline;

        public DriveSelectionItemControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to true. When false, OnlineModeChanged events no longer restyle the control,
        /// but the mode applied when DriveView is assigned still shows.
        /// </summary>
        public static readonly DependencyProperty ShowOnlineStatusChangeProperty =
            DependencyProperty.Register("ShowOnlineStatusChange", typeof(bool), typeof(DriveSelectionItemControl), new PropertyMetadata(true));

        public bool ShowOnlineStatusChange {
            get { return (bool)GetValue(ShowOnlineStatusChangeProperty); }
            set { SetValue(ShowOnlineStatusChangeProperty, value); }
        }



        /// <summary>
        /// Defaults to true, and the callback runs only on a change, so at the default the expander
        /// keeps its XAML visibility. The context menu reads this value only when DriveView is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty AllowLaunchProperty =
            DependencyProperty.Register("AllowLaunch", typeof(bool), typeof(DriveSelectionItemControl),
                new PropertyMetadata(true, AllowLaunchPropertyChangedCallback)
            );


        public bool AllowLaunch {
            get { return (bool)GetValue(AllowLaunchProperty); }
            set { SetValue(AllowLaunchProperty, value); }
        }

        public static readonly DependencyProperty DriveViewProperty =
            DependencyProperty.Register("DriveView", typeof(DriveView), typeof(DriveSelectionItemControl),
                           new PropertyMetadata(PropertyChangedCallback));

        public DriveView DriveView {
            get { return (DriveView)GetValue(DriveViewProperty); }
            set { SetValue(DriveViewProperty, value); }
        }
        /// <summary>
        /// The boxed new value matches "case true" only for a bool true; any other value collapses
        /// the expander.
        /// </summary>
        private static void AllowLaunchPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is DriveSelectionItemControl control) {
                switch (e.NewValue) {
                    case true:
                        control.OptionsExpander.Visibility = Visibility.Visible;
                        break;
                    default:
                        control.OptionsExpander.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is DriveSelectionItemControl control) {

                // Unhooking the previous drive stops it from updating this control after it has
                // been replaced.
                if (e.OldValue is IDriveView oldValue) {
                    oldValue.Drive.OnlineModeChanged -= control.Drive_OnlineModeChanged;
                    oldValue.Drive.StatusChanged -= control.Drive_StatusChanged;
                }

                if (e.NewValue is DriveView newValue) {
                    // GetRequiredService throws if the view's services have no IDispatcherService
                    // registered.
                    control._dispatcher = newValue.Services.GetRequiredService<IDispatcherService>();
                    newValue.Drive.OnlineModeChanged += control.Drive_OnlineModeChanged;
                    newValue.Drive.StatusChanged += control.Drive_StatusChanged;
                    // Runs the status handler once so the label is filled at once instead of
                    // waiting for the first StatusChanged event.
                    control.Drive_StatusChanged(control, EventArgs.Empty);
                    control.SetMode(newValue.Drive.OnlineMode);
                    // The menu is only configured if one is assigned; when launching is not
                    // allowed, it is hidden instead of being given actions.
                    if (control.ContextMenu != null) {
                        if (control.AllowLaunch) {
                            control.ContextMenu.ItemsSource = newValue.ContextActions;
                            control.ContextMenu.Visibility = Visibility.Visible;
                        } else {
                            control.ContextMenu.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        public string StatusInfo { get; set; }

        /// <summary>
        /// Reads the status string from the drive each time it is raised and copies it into both
        /// StatusInfo and the label.
        /// </summary>
        private void Drive_StatusChanged(object sender, EventArgs e) {
            _dispatcher.Invoke(new Action(() => {
                StatusInfo = DriveView.Drive.DriveControl.GetStatusString();
                StatusLabel.Text = StatusInfo;
            }));
        }

        private void Drive_OnlineModeChanged(object sender, OnlineModeChangedEventArgs args) {
            _dispatcher.Invoke(new Action(() => {
                if (ShowOnlineStatusChange) SetMode(args.Status);
            }));
        }

        /// <summary>
        /// Online gives a red "go offline" button and a flashing green LED. Offline gives a green
        /// "go online" button and an unlit LED. Any other mode, such as ReConnect, shows the
        /// reconnect button and a flashing red LED, and leaves the button's content and colours as
        /// they were.
        /// </summary>
        private void SetMode(OnlineMode onlineMode) {
            if (onlineMode == _currentOnlineMode) return;
            _currentOnlineMode = onlineMode;

            if (onlineMode == OnlineMode.Online) {
                OnlineOfflineButton.Content = AppStrings.GoOffline;
                OnlineOfflineButton.Appearance = ControlAppearance.Danger;
                OnlineOfflineButton.Background = Brushes.Red;
                OnlineOfflineButton.Foreground = Brushes.White;
                CommsLed.LedColor = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                CommsLed.State = Led.States.Flashing;
                ReconnectButton.Visibility = Visibility.Collapsed;
            } else if (onlineMode == OnlineMode.Offline) {
                ReconnectButton.Visibility = Visibility.Collapsed;
                OnlineOfflineButton.Content = AppStrings.GoOnline;
                OnlineOfflineButton.Appearance = ControlAppearance.Success;
                OnlineOfflineButton.Background = Brushes.Green;
                OnlineOfflineButton.Foreground = Brushes.White;
                CommsLed.LedColor = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                CommsLed.State = Led.States.Off;
            } else {
                ReconnectButton.Visibility = Visibility.Visible;
                CommsLed.LedColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                CommsLed.State = Led.States.Flashing;
            }
        }

        /// <summary>
        /// ReConnect and Online both take the drive offline, Offline brings it online, and any
        /// other mode does nothing. Because the method is async void, failures are caught here and
        /// written to the console. With ConfigureAwait(false), the rest of the method after the
        /// await is not tied to the UI thread.
        /// </summary>
        private async void OnlineOfflineButton_Click(object sender, RoutedEventArgs e) {
            try {
                if (DriveView.Drive.OnlineMode == OnlineMode.ReConnect) {
                    await DriveView.GoOffLine().ConfigureAwait(false);
                } else if (DriveView.Drive.OnlineMode == OnlineMode.Online) {
                    await DriveView.GoOffLine().ConfigureAwait(false);
                } else if (DriveView.Drive.OnlineMode == OnlineMode.Offline) {
                    await DriveView.GoOnline().ConfigureAwait(false);
                }
            } catch (Exception eee) {
                Console.WriteLine(eee);
            }
        }

        /// <summary>
        /// Reconnecting is simply another GoOnline request on the drive view.
        /// </summary>
        private async void ReconnectButton_Click(object sender, RoutedEventArgs e) {
            try {
                await DriveView.GoOnline().ConfigureAwait(false);
            } catch (Exception eee) {
                Console.WriteLine(eee);
            }
        }

        /// <summary>
        /// Assumes DriveView is already set; with AllowLaunch false, a double-click does nothing.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (AllowLaunch) {
                DriveView.Launcher.OpenDashBoard();
            }
        }

    }
}
