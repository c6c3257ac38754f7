/*
 * WPF Application helpers for startup and UI work: dispatcher pumping, assembly version checks,
 * typed resource lookup, startup JIT profiling and the touch switch. Pumping and profiling
 * failures are logged through Log rather than thrown.
 */
using System.Reflection;
using System.Runtime;
using System.Windows;
using System.Windows.Threading;
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;

namespace IxviVelStudio2.Extensions;

public static class ApplicationExtensions
{
    
    static readonly ILogger Log = LogFactoryManager.CreateLogger("Application");

    public static void DoEvents(this Application application)
    {
        try
        {
            // Blocks until the dispatcher runs an empty delegate at Render priority, so queued
            // work of that priority or higher is processed first; a null application does nothing.
            application?.Dispatcher
                .Invoke(DispatcherPriority.Render, new Action(delegate{}));
        }
        catch
        {
            Log.LogError("Failed to DoEvents");
        }
    }

    public static Version? GetVersion() => Assembly.GetExecutingAssembly().GetName().Version;

    public static bool IsUpdateAvailable(this Version serverVersion) => GetVersion() < serverVersion;



    public static T? GetResource<T>(this Application application, object key)
    {
        if (application?.TryFindResource(key) is T value)
            return value;

        return default;
    }

    public static void StartMulticoreJit(this Application application)
    {
        try
        {
            // The profile root has to be set before StartProfile, because the profile file is
            // recorded in and read from that folder.
            ProfileOptimization.SetProfileRoot(OptiToolDirectories.AppDataFolderPath);
            ProfileOptimization.StartProfile("Startup.Profile");
        }
        catch
        {
            Log.LogError("Failed to initialise Multicore JIT");
        }
    }

    public static void EnableTouchSupport(this Application application) => AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);
}
