/*
 * Main application window that wires up the view model, dialog presenter, taskbar progress and key
 * bindings. It adds a version and safe-mode label to the title bar and opens dropped files. It
 * also toggles a full-screen mode that hides the title bar and keeps the window topmost. Closing
 * waits until the view model has closed its project views, then the close is issued again. Unless
 * disabled by argument, a splash overlay shows until HideSplash fades it out.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using AvalonDock.Layout;
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Win32;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.Windows;

public partial class MainWindow
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("MainWindow");
    
    /// <summary>
    /// _isFullScreen records the current mode. The _preFullScreen fields hold the size, position
    /// and state captured on entering full screen and applied again on exit.
    /// </summary>
    private bool _isFullScreen;
    private double _preFullScreenHeight;
    private double _preFullScreenLeft;

    private WindowState _preFullScreenState;
    private double _preFullScreenTop;
    private double _preFullScreenWidth;
    private TitleBar? _windowTitleBar;
    /// <summary>
    /// Set just before the window closes itself a second time, so that second Closing pass goes
    /// through without asking the view model again.
    /// </summary>
    private bool _closeConfirmed;

    public MainWindow(MainWindowViewModel vm, IContentPresenter presenter, IKeyGestureService keyGestureService, IProgressService progressService)
    {
        InitializeComponent();
        
        if (CommandLineArgsService.Instance.IsInSafeMode)
        {
            AllowsTransparency = false;
        }
        
        progressService.TaskBarInfo = taskBarItemInfo;
        
        // The splash overlay starts visible unless the no-splash argument is given.
        SplashOverlay.Visibility = CommandLineArgsService.Instance.NoSplashScreen ? Visibility.Collapsed : Visibility.Visible;
        
        Width = 1000;
        Height = 750;

        // Gives the view model a delegate it can call to switch full screen on and off.
        vm.FullSceenToggle = FullSceenToggle;
        DataContext = vm;
        SetTheTitleBar();

        // Dialogs shown through the content presenter service appear in this window's
        // DialogPresenter.
        presenter.Presenter = DialogPresenter;

        AllowDrop = true;
        Drop += MainWindow_Drop;
        RegisterKeyBindings(vm, keyGestureService);
    }

    private void SetTheTitleBar()
    {
        // The title bar is taken from the window resources and added to the grid in code, which
        // lets full screen remove it and add it back.
        _windowTitleBar = Resources["TitleBar"] as TitleBar;
        if (_windowTitleBar != null)
        {
            TitleBarGrid.Children.Add(_windowTitleBar);
            if (_windowTitleBar.TrailingContent is System.Windows.Controls.TextBlock textBlock)
            {
                var safeModeText = CommandLineArgsService.Instance.IsInSafeMode ? " === SAFEMODE === " : string.Empty;
                if (CommandLineArgsService.Instance.IsInSafeMode)
                {
                    TitleBarGrid.Background = System.Windows.Media.Brushes.Yellow;
                }
                // Appends a space, the application version and, in safe mode, the marker text to
                // whatever the title text already holds.
                textBlock.Text += $" {ApplicationExtensions.GetVersion()}{safeModeText}";
            }
        }
    }

    private void RegisterKeyBindings(MainWindowViewModel vm, IKeyGestureService keyGestureService)
    {
        //Register public key bindings
        InputBindings.Add(new KeyBinding(vm.ToggleOnlineCommand,
            keyGestureService.ToggleOnline));
        InputBindings.Add(new KeyBinding(vm.ToggleFullScreenCommand,
            keyGestureService.ToggleFullScreen));
    }

    private void FullSceenToggle()
    {
        if (_isFullScreen)
        {
            this.ShowTitleBar();
            TitleBarGrid.Visibility = Visibility.Visible;
            TitleBarGrid.IsHitTestVisible = true;
            if (_windowTitleBar != null) TitleBarGrid.Children.Add(_windowTitleBar);
            Height = _preFullScreenHeight;
            Width = _preFullScreenWidth;
            WindowState = _preFullScreenState;

            if (WindowState == WindowState.Normal)
            {
                Left = _preFullScreenLeft;
                Top = _preFullScreenTop;
            }

            ExitFullScreenBtn.Visibility = Visibility.Collapsed;
            Topmost = false;
        }
        else
        {
            _preFullScreenState = WindowState;
            _preFullScreenTop = this.ActualTop();
            _preFullScreenLeft = this.ActualLeft();
            _preFullScreenHeight = ActualHeight;
            _preFullScreenWidth = ActualWidth;

            // Switching to Normal first makes the later Maximized assignment a real state change,
            // even if the window was already maximized.
            WindowState = WindowState.Normal;
            this.HideTitleBar();
            WindowState = WindowState.Maximized;
            TitleBarGrid.Visibility = Visibility.Collapsed;
            TitleBarGrid.IsHitTestVisible = false;
            TitleBarGrid.Children.Remove(_windowTitleBar);
            ExitFullScreenBtn.Visibility = Visibility.Visible;
            Topmost = true;
        }

        _isFullScreen = !_isFullScreen;
    }

    private async void MainWindow_Drop(object sender, DragEventArgs e)
    {
        try
        {
            // Only file drops are handled. Files open one at a time in the dropped order, and an
            // exception from any one of them is logged and leaves the remaining files unopened.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null) return;
            foreach (var file in files)
            {
                if (DataContext is MainWindowViewModel vm)
                {
                    Log.LogInformation("Opening {file} via drop", file);
                    // ConfigureAwait(true) keeps the code after each await on the UI thread.
                    await vm.OpenFile(file).ConfigureAwait(true);
                }
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to open file via drag and drop");
        }
    }

    private async void Window_Closing(object? sender, CancelEventArgs e)
    {
        // If the ViewModel is MainWindowViewModel, cast it and close the project views before closing the application.
        if (_closeConfirmed) return;
        // Without this view model the close goes ahead unchanged.
        if (DataContext is MainWindowViewModel vm)
        {
            // The close is cancelled up front, because WPF reads e.Cancel once this handler
            // returns at its first await; the window is closed again once the views agree.
            e.Cancel = true;
            var close = true;
            try
            {
                close = await vm.CloseProjectViewsAsync().ConfigureAwait(true);
            }
            finally
            {
                // A failure while closing the views does not keep the application open.
                if (close)
                {
                    _closeConfirmed = true;
                    // Calling Close re-enters this handler, which now returns at once because
                    // _closeConfirmed is set. When the views refuse to close, the flag stays false
                    // and the window stays open.
                    Close();
                }
            }
        }
    }

    private void FluentWindow_Loaded(object sender, RoutedEventArgs e)
    {
        ResizeWindowIfNeeded();
        // In safe mode the log opens automatically once the window has loaded.
        if (DataContext is MainWindowViewModel vm && CommandLineArgsService.Instance.IsInSafeMode)
        {
            vm.OpenLogCommand.Execute(null);
        }
    }

    /// <summary>
    /// Should be on the UI thread
    /// </summary>
    public void HideSplash()
    {
        // Fades the overlay's opacity from 1 to 0 over 400 ms; the overlay is collapsed only once
        // the fade completes.
        var storyboard = new Storyboard();
        var opacityAnimation = new DoubleAnimation
        {
            From = 1,
            To = 0,
            Duration = new Duration(TimeSpan.FromMilliseconds(400))
        };

        Storyboard.SetTarget(opacityAnimation, SplashOverlay);
        Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
        storyboard.Children.Add(opacityAnimation);

        storyboard.Completed += OnFadeAnimationCompleted;
        storyboard.Begin();
    }

    void OnFadeAnimationCompleted(object? sender, EventArgs e)
    {
        if (sender is Storyboard storyboard)
        {
            storyboard.Completed -= OnFadeAnimationCompleted;
        }

        // Collapsing the faded overlay stops it from taking up layout space and input, and turning
        // off the indeterminate progress ends its animation.
        SplashOverlay.Visibility = Visibility.Collapsed;
        SplashProgress.IsIndeterminate = false;
    }

    private void ResizeWindowIfNeeded()
    {
        bool IsDifferent(double g, double i)
        {
            return Math.Abs(g - i) > 0.5; //Minimize floating point issues
        }

        var screen = this.GetScreen();
        // Leaves a 50-unit margin inside the screen's working area. The desired sizes differ from
        // the current ones only when the window is larger than that margin allows.
        var workingAreaHeight = screen.WorkingArea.Height - 50;
        var workingAreaWidth = screen.WorkingArea.Width - 50;

        var desiredHeight = Math.Min(workingAreaHeight, Height);
        var desiredWidth = Math.Min(workingAreaWidth, Width);
        // For example, a 728-high working area allows 678, so the 750 starting height maximizes
        // the window. The 0.5 tolerance ignores rounding noise.
        if (IsDifferent(Height, desiredHeight) ||
            IsDifferent(Width, desiredWidth))
            WindowState = WindowState.Maximized;
    }
}
