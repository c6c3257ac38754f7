using BelsaBex.LegacyUpdates;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.Communications.Comms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Core;
using Serilog.Sinks.File;
using System.IO;
using Wpf.Ui;
using System.Text.Json;
using System.Net.Http;
using BelsaBex.FileUtilities;
using System.ComponentModel;
using Wpf.Ui.Abstractions;

using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using IxviVelStudio2.ViewModels.Pages.NetworkScan;
using IxviVelStudio2.ViewModels.Pages.Settings;
using IxviVelStudio2.Views;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;
using IxviVelStudio2.Views.Pages.NetworkScan;
using IxviVelStudio2.Views.Pages.Settings;
using IxviVelStudio2.Windows;
using System.Windows;

using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals;
using IxviVelStudio2.Dock;
using System.IO.Pipes;
using System.Windows.Controls;
using System.Windows.Documents;

using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using Serilog.Extensions.Logging;
using Serilog.Events;

namespace IxviVelStudio2;

public sealed class AppHost {        

    private static readonly Microsoft.Extensions.Logging.ILogger Log = LogFactoryManager.CreateLogger("AppHost");

    /// <summary>
    /// DI Container host for the app
    /// </summary>
    private IHost? _host;

    /// <summary>
    /// Access to a singleton for this class is always required.
    /// </summary>
    public static AppHost Instance { get; } = new();

    /// <summary>
    /// 1 Private constructor prevents instantiation from outside the class
    /// </summary>
    private AppHost() { }


    /// <summary>
    /// Provide Access to the service collection.
    /// </summary>
    public IServiceProvider Services => _host?.Services ?? throw new InvalidOperationException();
    
    /// <summary>
    /// Create the host, inject the services and prepare the log factory ready for use.
    /// </summary>
    public void Initialise()
    {            
        // 2 Build the host
        IHostBuilder hostBuilder = CreateHostBuilder();

        // 3 Build the host from the builder
        _host = hostBuilder.Build();

        // 4 Apply the logging settings
        ConfigureLogging();
    }

    /// <summary>
    /// Shortcut for accessing a service from the app host.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T GetRequiredService<T>() where T : notnull
        => Services.GetRequiredService<T>();

    /// <summary>
    /// Create a host builder
    /// 1. This converts all the App classes to Singletons or Transients, ready for injection
    /// 2. It injects ILogger configurations for each decendant class, so they can all use one ILogger interface
    /// </summary>
    /// <returns></returns>
    private IHostBuilder CreateHostBuilder()
    {
        // The default builder also loads configuration and default logging providers; UseSerilog
        // below replaces the logging pipeline with Serilog.
        IHostBuilder hostBuilder = Host.CreateDefaultBuilder();

        // 1 Enable the logging
        hostBuilder.UseSerilog((ctx, services, loggerConfig) => ConfigureLoggerService(ctx, services, loggerConfig), preserveStaticLogger: false, writeToProviders: false);

        // 2 Register the services we want to inject
        hostBuilder.ConfigureServices(services => ConfigureServices(services));

        return hostBuilder;
    }

    /// <summary>
    /// Add the services for dependency injection
    /// </summary>
    /// <param name="services"></param>
    private void ConfigureServices(IServiceCollection services)
    {
        AddWpfUiServices(services);
        AddIdlServices(services);
        AddViewsandViewModels(services);

        // Scoped, so resolving from the root provider returns one instance for the app's lifetime
        // unless a scope is created.
        services.AddScoped<IMessageService>(s =>
            new MessageService(
                s.GetRequiredService<IDispatcherService>(),
                s.GetRequiredService<IContentPresenter>(),
                s.GetRequiredService<IRecentFilesService>()));
    }

    /// <summary>
    /// Setup logging system
    /// </summary>
    private void ConfigureLogging()
    {
        // Use Serilog
        LogFactoryManager.SetLoggerFactory(new SerilogLoggerFactory(Serilog.Log.Logger));
        // The null-conditional only guards the host; once Initialise has built it, a missing
        // IUserSettingsService throws here rather than logging null.
        Serilog.Log.Logger.Information("Logging level = {level}", _host?.Services.GetRequiredService<IUserSettingsService>().GetLogLevel());
    }

    /// <summary>
    /// Start the host to initiate the DI environment
    /// </summary>
    /// <returns></returns>
    public Task StartAsync() 
        => _host?.StartAsync() ?? throw new InvalidOperationException();

    /// <summary>
    /// Stop the host as the app is closing
    /// </summary>
    /// <returns></returns>
    public Task StopAsync()
        => _host?.StopAsync() ?? throw new InvalidOperationException();

    /// <summary>
    /// Host disposal
    /// </summary>
    public void Dispose()
    {
        _host?.Dispose();
    }

    /// <summary>
    /// Setup the logging system
    /// </summary>
    /// <param name="ctx"></param>
    /// <param name="services"></param>
    /// <param name="loggerConfig"></param>
    private void ConfigureLoggerService(HostBuilderContext ctx, IServiceProvider services, LoggerConfiguration loggerConfig)
    {
        // LoggingLevelSwitch is a DI singleton, so the level set here is the same instance the
        // rest of the app can change at runtime, and the change handler fires for every later
        // adjustment.
        var loggingLevel = services.GetRequiredService<LoggingLevelSwitch>();
        loggingLevel.MinimumLevelChanged += LoggingSwitch_MinimumLevelChanged;
        // Safe mode overrides the saved user level so that everything down to Verbose reaches the
        // sinks, whatever the settings file says.
        if (CommandLineArgsService.Instance.IsInSafeMode)
        {
            // Allows reporting of any problems that may occur due to Tool or DriveDef problems.
            loggingLevel.MinimumLevel = LogEventLevel.Verbose;
        }
        else
        {
            loggingLevel.MinimumLevel = services.GetRequiredService<IxviVelStudio2.Services.IUserSettingsService>().GetLogLevel();
        }

        // Resolving LogView here ties the on-screen sink to the singleton view instance; because
        // LogView is registered as a singleton, the page shown in the main view is the one this
        // sink writes into.
        var logView = services.GetRequiredService<LogView>();

        // The switch controls the global minimum, so each sink only sees events at or above it.
        // The file sink's own Verbose restriction never filters further, while telemetry drops
        // anything below Information even when the switch is lower.
        loggerConfig
            .Enrich.FromLogContext()
            .MinimumLevel.ControlledBy(loggingLevel)
            .WriteTo.File(Path.Combine(OptiToolDirectories.LogFolderPath, $"{BrandStrings.AppName}Log_.txt"), Serilog.Events.LogEventLevel.Verbose, rollingInterval: RollingInterval.Day)
            .WriteTo.RichTextBox(
                logView.MyRichTextBox,
                outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
            )
            .WriteTo.ApplicationInsights(
                services.GetRequiredService<ITelemetryService>().Client,
                Serilog.TelemetryConverter.Traces, 
                restrictedToMinimumLevel: LogEventLevel.Information);
    }

    private void LoggingSwitch_MinimumLevelChanged(object? sender, LoggingLevelSwitchChangedEventArgs e)
    {
        // This runs on every change of the shared switch, including the first assignment during
        // logger setup, so the log records the starting level as well as later changes.
        Log.LogInformation("Logging level changed from {oldLevel} to {level}", e.OldLevel, e.NewLevel);
    }

    /// <summary>
    /// Add core services
    /// </summary>
    /// <param name="services"></param>
    private void AddIdlServices(IServiceCollection services)
    {
        services.AddSingleton<IBuildInformation, BuildInformation>();
        services.AddSingleton<IOSVersionHelper, Win32.OSVersionHelper>();

        string connectionString = "InstrumentationKey=<instrumentation-key>;IngestionEndpoint=https://eastus-8.in.applicationinsights.azure.com/;LiveEndpoint=https://eastus.livediagnostics.monitor.azure.com/;ApplicationId=<application-id>";
        services.AddSingleton<ITelemetryService, TelemetryService>(s =>
            new TelemetryService(
                connectionString,
                s.GetRequiredService<IOSVersionHelper>()));

        // Application.Current must already exist when services are configured, so Initialise has
        // to run on the UI thread after the WPF Application is constructed. The dispatcher is
        // captured once here, at registration time.
        services.AddSingleton<IDispatcherService>(new DispatcherService(Application.Current.Dispatcher));

        services.AddSingleton<IWindowsPowerManager, IxviVelStudio2.Win32.WindowsPowerManager>();

        services.AddSingleton<IUserSettingsService, UserSettingsService>();

        services.AddSingleton<IRecentFilesService, RecentFilesService>();

        services.AddSingleton<IDriveProjectFactory, DriveProjectFactory>();

        services.AddSingleton<DriveFactory>();

        services.AddScoped<IFileService, FileService>();

        services.AddSingleton<IUsbServices, UsbServices>();

        services.AddSingleton<IHttpClientService, HttpClientService>();        

        // Registered through a factory so the update service receives branding strings and folder
        // paths that the container cannot supply.
        services.AddSingleton<IIxviVelUpdateService>(ConfigureIxviVelUpdateService);
        services.AddSingleton<ILegacyWebService>(ConfigureLegacyWebService);

        // For Key mappings
        services.AddSingleton<IKeyGestureService, KeyGestureService>();
        
        // Shared by ConfigureLoggerService and any service that adjusts the log level, so it must
        // stay a singleton for runtime level changes to take effect.
        services.AddSingleton<LoggingLevelSwitch>();

        services.AddTransient<IParameterSearch, ParameterSearch>();

        // DriveDefinition Repository
        services.AddSingleton<IDriveDefinitionRepro>(new DriveDefinitionRepro(OptiToolDirectories.DatabasePath));

        // Look for and create Block library
        string?  blockLibraryPath = Directory.GetFiles(OptiToolDirectories.ToolsPath).FirstOrDefault(f => f.EndsWith(".bddfs"));
        // FirstOrDefault takes only the first .bddfs file in the tools folder; any others are
        // ignored. Directory.GetFiles throws if the tools folder does not exist.
        if (blockLibraryPath != null && !String.IsNullOrEmpty(blockLibraryPath))
        {
            // BlockLibrary is built eagerly here, so a load failure is caught during registration
            // and the app starts without the service rather than failing at first use.
            try
            {
                // When no library file is found or loading fails, BlockLibrary is never
                // registered, so consumers must resolve it with GetService and handle null.
                services.AddSingleton<BlockLibrary>(new BlockLibrary(blockLibraryPath));
            }
            catch { Log.LogError("Failed to load custom block library"); }
        }
       
        services.AddSingleton<IDiscoveryService, DiscoveryService>();

        services.AddSingleton<IProjectManager, ProjectManager>();

        services.AddTransient<IDriveViewLauncher, DriveViewLauncher>();

        // Branding properties
        services.AddSingleton<IBranding, Branding>();

        // Provide some values required for any drive project
        services.AddTransient<IDriveProject>((IServiceProvider serviceProvider) => new DriveProject(serviceProvider));

        // Close all views of a parameter page so that we can resubscribe
        services.AddSingleton<IViewCloser, ViewCloser>();

        // Sharing a connection instance between Loaded drive and Standalone views
        services.AddSingleton<IShareService, ShareService>();

        services.AddTransient<ILuaServiceFactory, LuaServiceFactory>();

        services.AddSingleton<IClipboardService, ClipboardService>();

        services.AddSingleton<IKeyBoardService, KeyBoardService>();

        services.AddSingleton<IDocumentCreator, DocumentCreator>();

        // Both exporters share one interface, so consumers must ask for them by key; the key
        // strings here must match the ones used at resolution.
        services.AddKeyedSingleton<IParameterExporter, ParameterExporterRtf>("RtfExporter");
        services.AddKeyedSingleton<IParameterExporter, ParameterExporterPdf>("PdfExporter");

        services.AddSingleton<IDockLayoutManager, DockLayoutManager>();

        services.AddSingleton<Services.IWin32, Win32.Win32>();

        services.AddSingleton<IParameterFavouritesService>(
            new ParameterFavouritesService(OptiToolDirectories.FavouritesPath));

        // The history file path is fixed at registration; the service is created eagerly, before
        // the host is built.
        services.AddSingleton<IConnectionHistoryService>(
            new ConnectionHistoryServiceService(System.IO.Path.Combine(OptiToolDirectories.UserSettingsPath, "History.xml")));

        services.AddSingleton<IScopePresetService, ScopePresetService>();
    }

    /// <summary>
    /// Configure automatic updater
    /// </summary>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    private IIxviVelUpdateService ConfigureIxviVelUpdateService(IServiceProvider serviceProvider)
    {
        var httpClientService = serviceProvider.GetRequiredService<IHttpClientService>();
        var driveDefinitionRepository = serviceProvider.GetRequiredService<IDriveDefinitionRepro>();
        var legacyWebService = serviceProvider.GetRequiredService<ILegacyWebService>();

        return new IxviVelUpdateService(
            httpClientService,
            driveDefinitionRepository,
            BrandStrings.CompanyNameShort,
            OptiToolDirectories.ImagesPath,
            OptiToolDirectories.ToolsPath,
            legacyWebService);
    }

    /// <summary>
    /// For use with landdriveservice
    /// </summary>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    private ILegacyWebService ConfigureLegacyWebService(IServiceProvider serviceProvider)
    {
        var branding = serviceProvider.GetRequiredService<IBranding>();
        return new LegacyWebService(
            "https://www.updates.example/OTS/update_webservice_ots/DownloadService.asmx",
            BrandStrings.LegacyCompanyNameShortForWebService,
            branding.LegacyKeyVersion);
    }

    /// <summary>
    /// Add windows and pages
    /// </summary>
    /// <param name="services"></param>
    private void AddViewsandViewModels(IServiceCollection services)
    {
        // Main window with navigation
        services.AddSingleton<MainWindowViewModel>();
        // The main window is a singleton, so closing it ends the only instance; it cannot be
        // resolved again to reopen it.
        services.AddSingleton<MainWindow>();

        // Settings page
        services.AddTransient<SettingsViewModel>();
        // Settings pages are singletons, so navigating away and back keeps their state and their
        // view models.
        services.AddSingleton<AboutPage>();
        services.AddSingleton<AboutViewModel>();

        services.AddSingleton<GeneralSettingsPage>();
        services.AddSingleton<GeneralSettingsViewModel>();

        services.AddSingleton<AccessibilityPage>();
        services.AddSingleton<AccessibilityViewModel>();

        services.AddSingleton<ThirdPartyLibraries>();
        services.AddSingleton<ThirdPartyLibrariesViewModel>();

        services.AddSingleton<DebugPage>();
        services.AddSingleton<DebugViewModel>();

        // Network Scanner Wizard
        services.AddTransient<ScanNetworkWindow>();
        // The wizard window is transient but its view model and page singletons persist, so a
        // reopened wizard starts from the state the previous run left behind.
        services.AddSingleton<ScanNetworkWindowViewModel>();

        // Wizard Page: Network Scan, Step 1 of 2
        services.AddSingleton<ScanSetup>();
        services.AddSingleton<ScanSetupViewModel>();

        // Wizard Page: Network Scan, Step 2 of 2
        services.AddSingleton<DriveScanning>();
        services.AddSingleton<DriveScanningViewModel>();
        
        // Firmware Update Wizard
        services.AddTransient<FirmwareUpdate>();
        // As with the scan wizard, reopening the firmware window reuses this view model and the
        // singleton pages, so leftover state from a previous update carries over.
        services.AddSingleton<FirmwareUpdateViewModel>();

        // Wizard Page: Update Mode Selection (Firmware)
        services.AddSingleton<UpdateModeSelection>();
        services.AddSingleton<UpdateModeSelectionViewModel>();

        // Wizard Page: File selection (Firmware - 1 of 4)
        services.AddSingleton<FileSelection>();
        // The page is a singleton but its view model is transient; each resolution of the view
        // model yields a fresh instance, while the page keeps whichever one it was given first.
        services.AddTransient<FileSelectionViewModel>();

        // Wizard Page: Update Summary (Firmware - 2 of 4)
        services.AddSingleton<UpdateSummary>();
        services.AddTransient<UpdateSummaryViewModel>();

        // Wizard Page: Actual file update (Firmware - 3 of 4)
        services.AddSingleton<Updating>();
        services.AddSingleton<UpdatingViewModel>();

        // Wizard Page: Done! (Firmware - 4 of 4)
        services.AddSingleton<Finished>();
        services.AddSingleton<FinishedViewModel>();

        // Wizard Page: File selection (Automatic Updater)
        services.AddSingleton<AutoFileSelection>();
        services.AddSingleton<AutoFileSelectionViewModel>();

        // Main view
        services.AddTransient<StartView>();
        services.AddTransient<StartViewModel>();

        // News Feed for Main view
        services.AddTransient<NewsFeed>();
        services.AddTransient<NewsFeedViewModel>();

        // LogView for Main view
        services.AddSingleton<LogView>();

        // Virtual Drive parameter setup
        services.AddTransient<VirtualDriveSetup>();
        services.AddTransient<VirtualDriveSetupViewModel>();

        services.AddTransient<DeviceCloningView>();
        services.AddTransient<DeviceCloningViewModel>();

        services.AddTransient<IpConfigView>();
        services.AddTransient<IpConfigViewModel>();

        // self Injection
        services.AddTransient<ParameterTableCompare>();
        services.AddTransient<ParameterTableCompareViewModel>();
        
        // Progress Service
        services.AddSingleton<IProgressService, ProgressService>();

    }

    /// <summary>
    /// Add in services from the WPF UI Library for the NavigationView and controls
    /// </summary>
    /// <param name="services"></param>
    private void AddWpfUiServices(IServiceCollection services)
    {
        // For WPF UI Library
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<IThemeService, ThemeService>();
        services.AddSingleton<IContentPresenter, ContentPresenterInfo>();
        services.AddSingleton<IContentDialogService, ContentDialogService>();
        // Pages are resolved from the root provider through this provider, so each page's lifetime
        // follows its registration above.
        services.AddSingleton<INavigationViewPageProvider, DependencyInjectionNavigationViewPageProvider>();
    }
}

// This is present so that when we are injecting a page waiting for an injected viewmodel, it can be found
public class DependencyInjectionNavigationViewPageProvider : INavigationViewPageProvider
{
    /// <summary>
    /// Store access to the DI services - used for injectin pages and viewmodels
    /// </summary>
    private IServiceProvider _serviceProvider;

    /// <summary>
    /// Acquire the service's provider.   Since we are injecting services already, we can assume there will be some.
    /// </summary>
    /// <param name="serviceProvider"></param>
    public DependencyInjectionNavigationViewPageProvider(IServiceProvider serviceProvider)
    {
        // The provider is the root container, so scoped registrations resolved through it behave
        // as singletons.
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Used for injected viewmodels to their Views.
    /// </summary>
    /// <param name="pageType"></param>
    /// <returns></returns>
    public object? GetPage(Type pageType) => _serviceProvider.GetService(pageType);
}
