using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using BelsaBex.Logging;

namespace IxviVelStudio2.ViewModels.Pages.Settings;

/// <summary>
/// View model for the Third-Party Library page.
/// </summary>
public partial class ThirdPartyLibrariesViewModel : ObservableObject
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger<ThirdPartyLibrariesViewModel>();

    [ObservableProperty]
    private ObservableCollection<NugetPackageInfo>? _libraries = null;

    /// <summary>
    /// Class constructor.
    /// </summary>
    public ThirdPartyLibrariesViewModel()
    {
        GetPackages();
    }

    /// <summary>
    /// Get the 3rd party package information.
    /// </summary>
    private void GetPackages()
    {
        var packages = NugetPackageInfo.ReadPackageInfoFile();
        // A null result leaves Libraries null instead of empty, so the page binds to no list.
        if (packages != null)
        {
            Libraries = new ObservableCollection<NugetPackageInfo>(packages);
        }
        else
        {
            Log.LogInformation("Could not load 3rd party package information");
        }
    }

    /// <summary>
    /// Launch Url in default Windows browser.
    /// </summary>
    /// <param name="url">The url to launch.</param>
    public void GotoUrl(string url)
    {
        // Null or empty URLs are ignored without logging.
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        try
        {
            // UseShellExecute makes the OS open the URL with its registered handler, the default
            // browser; with it false, the URL would be taken as an executable path and the start
            // would fail.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch
        {
            // Any failure to start the browser is logged and swallowed, so it never reaches the
            // page.
            Log.LogError("Failed to open URL {url}", url);
        }
    }
}
