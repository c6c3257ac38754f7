using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BelsaBex.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Scicharts;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Windows;
using Microsoft.Extensions.Logging;
using SciChart.Core.Utility;

namespace IxviVelStudio2;

/// <summary>
/// The program's start: reads the command line, makes the folders, builds the host, applies the
/// theme, catches unhandled exceptions, starts the host and shows the main window from the
/// service container; on exit it stops and disposes in reverse.
/// </summary>
public partial class App : Application
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(App));

    public App()
    {
        // must be set before WPF initialises input
        this.EnableTouchSupport();
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        this.StartMulticoreJit();
        // first: safe mode sets the render mode before any window exists, /? exits
        CommandLineArgsService.Instance.ProcessCommandLineArgs(e.Args);
        OptiToolDirectories.Initialise();
        AppHost.Instance.Initialise();
        FieldBus.LoggingManager.Logger = LogFactoryManager.CreateLogger("FieldBus");
        IxviVelThemeManager.Instance.ApplyUiCustomisation();

        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (_, args) => ReportCrash((Exception)args.ExceptionObject, false);
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            args.SetObserved();
            Log.LogError(args.Exception, "Unobserved task exception");
            Log.TrackCrash(args.Exception);
        };

        await AppHost.Instance.StartAsync();
        // the chart library runs without a licence key: none is in the project
        SciChartDebugLogger.Instance.SetLogger(new MyScichartLogger());

        var window = AppHost.Instance.GetRequiredService<MainWindow>();
        MainWindow = window;
        window.Show();
        // the start page in the document area, as File → Home opens it
        AppHost.Instance.GetRequiredService<MainWindowViewModel>().HomeCommand.Execute(null);
        AppHost.Instance.GetRequiredService<IUserSettingsService>().SetLastLoaded(DateTime.Now);

        await Task.Delay(AppHost.Instance.GetRequiredService<IBranding>().MinSplashScreenDelayMs);
        window.HideSplash();
    }

    protected override async void OnExit(ExitEventArgs e)
    {
        await AppHost.Instance.StopAsync();
        AppHost.Instance.GetRequiredService<ITelemetryService>().Exit();
        AppHost.Instance.GetRequiredService<MainWindowViewModel>().Dispose();
        AppHost.Instance.Dispose();
        Serilog.Log.CloseAndFlush();
        base.OnExit(e);
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        e.Handled = true;
        ReportCrash(e.Exception, true);
    }

    /// <summary>
    /// Logs and reports the exception; on the UI thread the crash window shows it too.
    /// </summary>
    private void ReportCrash(Exception ex, bool showWindow)
    {
        Log.LogCritical(ex, "Unhandled exception");
        Log.TrackCrash(ex);
        if (showWindow)
        {
            new UnHandledErrorWindow(ex, AppHost.Instance.GetRequiredService<IShareService>()).ShowDialog();
        }
    }
}
