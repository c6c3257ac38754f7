/*
 * Get and set pairs for settings: the Wpf.Ui theme, the Serilog log level, font size, last-loaded
 * time and a sync-on-startup flag.
 */
using Serilog.Events;
using Wpf.Ui.Appearance;

namespace IxviVelStudio2.Services;

public interface IUserSettingsService
{
    void SetTheme(ApplicationTheme theme);

    ApplicationTheme GetTheme();

    void SetLogLevel(LogEventLevel logLevel);

    LogEventLevel GetLogLevel();

    void SetFontSize(double fontSize);

    double GetFontSize();

    void SetLastLoaded(DateTime lastLoaded);

    DateTime GetLastLoaded();

    void SetSyncFilesOnStartUp(bool value);

    bool GetSyncFilesOnStartUp();
}
