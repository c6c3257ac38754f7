// Stand-in for WPF-UI's Wpf.Ui.Appearance: the application theme and accent colours as plain resources.
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown,
    Dark,
    Light
}

public delegate void ThemeChangedEvent(ApplicationTheme currentApplicationTheme, Color systemAccent);

/// <summary>
/// Keeps the current theme and writes the theme brushes the program reads into the application's
/// resources.
/// </summary>
public static class ApplicationThemeManager
{
    private static ApplicationTheme _theme = ApplicationTheme.Unknown;

    public static event ThemeChangedEvent? Changed;

    public static ApplicationTheme GetAppTheme() => _theme;

    /// <summary>
    /// Sets the theme's background and text brushes and raises <see cref="Changed"/>. The backdrop
    /// is a window effect of the real library; plain windows keep their own.
    /// </summary>
    public static void Apply(ApplicationTheme applicationTheme, WindowBackdropType backgroundEffect = WindowBackdropType.Mica, bool updateAccent = true)
    {
        _theme = applicationTheme;
        var dark = applicationTheme == ApplicationTheme.Dark;
        if (Application.Current is { } app)
        {
            app.Resources["ApplicationBackgroundBrush"] = new SolidColorBrush(dark ? Color.FromRgb(0x20, 0x20, 0x20) : Color.FromRgb(0xFA, 0xFA, 0xFA));
            app.Resources["TextControlForeground"] = dark ? Brushes.White : Brushes.Black;
        }

        Changed?.Invoke(applicationTheme, ApplicationAccentColorManager.SystemAccent);
    }
}

/// <summary>
/// Keeps the accent colours and puts them in the application's resources.
/// </summary>
public static class ApplicationAccentColorManager
{
    public static Color SystemAccent { get; private set; } = Colors.DodgerBlue;

    public static void Apply(Color systemAccent, Color primaryAccent, Color secondaryAccent, Color tertiaryAccent)
    {
        SystemAccent = systemAccent;
        if (Application.Current is not { } app) return;
        app.Resources["SystemAccentColor"] = systemAccent;
        app.Resources["SystemAccentColorPrimary"] = primaryAccent;
        app.Resources["SystemAccentColorSecondary"] = secondaryAccent;
        app.Resources["SystemAccentColorTertiary"] = tertiaryAccent;
    }
}
