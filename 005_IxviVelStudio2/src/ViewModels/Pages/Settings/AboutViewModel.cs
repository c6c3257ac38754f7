using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using Wpf.Ui.Appearance;

namespace IxviVelStudio2.ViewModels.Pages.Settings;

public partial class AboutViewModel : ObservableObject
{
    [ObservableProperty]
    private string _buildDate = string.Empty;

    [ObservableProperty]
    private string _copyright = string.Empty;

    [ObservableProperty]
    private string? _imageSource;

    [ObservableProperty]
    private SolidColorBrush _hyperlinkColour;

    private readonly SolidColorBrush _darkBrush = new SolidColorBrush(Colors.White);
    /// <summary>
    /// Read once when the view model is built, so the application's resources must already hold
    /// this key, and the cast needs that resource to be a SolidColorBrush.
    /// </summary>
    private readonly SolidColorBrush _lightBrush = (SolidColorBrush)System.Windows.Application.Current.Resources["BrandPrimaryBrush"];

    [ObservableProperty]
    private string _versionInfo = string.Empty;

    public AboutViewModel(IBuildInformation buildInfo)
    {
        VersionInfo = ApplicationExtensions.GetVersion().ToString();
        // The built time shows as a two-digit day, full month name, four-digit year and 24-hour
        // time with no leading zero on the hour, all inserted into the localised formatter.
        BuildDate = string.Format(AppStrings.BuiltFormatter, $"{buildInfo.BuildDateTime:dd MMMM yyyy H:mm}");
        Copyright = string.Format(BrandStrings.Copyright, buildInfo.BuildDateTime.Year);
        UpdateScreen(ApplicationThemeManager.GetAppTheme());
        ApplicationThemeManager.Changed += ApplicationThemeManagerOnChanged;
    }

    private void ApplicationThemeManagerOnChanged(ApplicationTheme currentApplicationTheme, Color systemAccent)
    {
        UpdateScreen(currentApplicationTheme);
    }

    private void UpdateScreen(ApplicationTheme theme)
    {
        // Any theme other than Dark, including high contrast, gets the light logo and the brand
        // brush.
        var fileName = theme == ApplicationTheme.Dark ? "BrandLogo_Dark.png" : "BrandLogo.png";
        ImageSource = $"pack://application:,,,/Resources/Branding/{fileName}";
        HyperlinkColour = theme == ApplicationTheme.Dark ? _darkBrush : _lightBrush;
    }
}
