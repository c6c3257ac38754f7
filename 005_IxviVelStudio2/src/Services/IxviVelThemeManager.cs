/*
 * Keeps the application's light and dark resource sets in step with the Wpf.Ui application theme,
 * and applies the saved theme, font size and brand accent colours at start-up. One shared instance
 * builds the six dictionaries once. ApplyUiCustomisation subscribes to
 * ApplicationThemeManager.Changed and then applies the stored theme, so the handler swaps the
 * dock, brand and colour dictionaries on that switch and on every later one.
 */
using System.Windows;
using System.Windows.Media;
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using Wpf.Ui.Appearance;

namespace IxviVelStudio2.Services;

public class IxviVelThemeManager
{
    /// <summary>
    /// Each light/dark pair is created once and the same instances are added and removed later, so
    /// MergedDictionaries.Remove finds them by reference.
    /// </summary>
    private ResourceDictionary? _brandDark;
    private ResourceDictionary? _brandLight;
    private ResourceDictionary? _coloursDark;
    private ResourceDictionary? _coloursLight;
    private ResourceDictionary? _dockDark;
    private ResourceDictionary? _dockLight;

    private static readonly ILogger Log = LogFactoryManager.CreateLogger<IxviVelThemeManager>();

    public static IxviVelThemeManager Instance { get; } = new();

    private IxviVelThemeManager()
    {
        // Setting Source loads the XAML here, so a missing or invalid resource file fails during
        // construction of Instance rather than at the first theme switch.
        _brandLight = new ResourceDictionary
        {
            Source = new Uri("Resources/Branding/BrandColours.xaml",  UriKind.Relative)
        };

        _brandDark = new ResourceDictionary
        {
            Source = new Uri("Resources/Branding/BrandColours_Dark.xaml",  UriKind.Relative)
        };

        _dockLight = new ResourceDictionary
        {
            Source = new Uri("Resources/Styles/Dock_Light.xaml",  UriKind.Relative)
        };

        _dockDark = new ResourceDictionary
        {
            Source = new Uri("Resources/Styles/Dock_Dark.xaml",  UriKind.Relative)
        };

        _coloursLight = new ResourceDictionary
        {
            Source = new Uri("/Resources/Styles/Colours.xaml",  UriKind.Relative)
        };

        _coloursDark = new ResourceDictionary
        {
            Source = new Uri("/Resources/Styles/Colours_Dark.xaml",  UriKind.Relative)
        };
    }
    internal  void ApplyUiCustomisation()
    {
        Log.LogDebug("=== Applying colour scheme ===");
        // The handler is subscribed before SetupTheme runs, so a Changed event raised by that
        // first Apply call already merges the matching dictionaries.
        ApplicationThemeManager.Changed += ApplicationThemeManager_Changed;
        var service = AppHost.Instance.GetRequiredService<IUserSettingsService>();
        // Stores the saved size under the GlobalFontSize application resource key.
        Application.Current.Resources["GlobalFontSize"] = service.GetFontSize();
        SetupTheme(service.GetTheme());
    }

    private static void SetupTheme(ApplicationTheme themeToApply)
    {
        ApplicationThemeManager.Apply(themeToApply, Wpf.Ui.Controls.WindowBackdropType.Mica, true);

        // These are hard casts: each key must exist in the application resources and hold a Color,
        // otherwise the cast throws.
        var systemAccent = (Color)Application.Current.Resources["BrandSystem"];
        var primaryAccent = (Color)Application.Current.Resources["BrandPrimary"];
        var secondaryAccent = (Color)Application.Current.Resources["BrandSecondary"];
        // The secondary brand colour fills both the secondary and the tertiary accent slots.
        ApplicationAccentColorManager.Apply(systemAccent, primaryAccent, secondaryAccent, secondaryAccent);
    }

    private void ApplicationThemeManager_Changed(ApplicationTheme currentApplicationTheme, Color systemAccent)
    {
        Log.LogTrace("Setting theme to {theme}", currentApplicationTheme.ToString());
        // Only Light selects the light set; every other theme value falls through to the dark set.
        if (currentApplicationTheme == ApplicationTheme.Light)
        {
            // The outgoing set is removed before the incoming one is added, so both variants are
            // never merged at once; removing a dictionary that is not present does nothing.
            RemoveDictionary(_dockDark);
            RemoveDictionary(_brandDark);
            RemoveDictionary(_coloursDark);
            AddDictionary(_dockLight);
            AddDictionary(_brandLight);
            AddDictionary(_coloursLight);
            return;
        }
        RemoveDictionary(_dockLight);
        RemoveDictionary(_brandLight);
        RemoveDictionary(_coloursLight);
        AddDictionary(_dockDark);
        AddDictionary(_brandDark);
        AddDictionary(_coloursDark);
    }

    private void RemoveDictionary(ResourceDictionary? dict)
    {
        if (dict is not null)
        {
            Application.Current.Resources.MergedDictionaries.Remove(dict);
        }
    }
    private void AddDictionary(ResourceDictionary? dict)
    {
        if (dict is not null)
        {
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }
    }
}
