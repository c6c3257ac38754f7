/*
 * Reads and writes the user's preferences in the application settings store, saving after every
 * setter so each change persists at once. Theme and log level are stored as short strings and
 * mapped back to enum values, with unknown stored values falling back to Light and Verbose. The
 * constructor copies settings from an earlier application version when flagged and applies the
 * stored language. It then keeps the stored language in step with culture changes.
 */
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Strings;
using Serilog.Events;
using System;
using Wpf.Ui.Appearance;

namespace IxviVelStudio2.Services
{
    public class UserSettingsService : IUserSettingsService
    {
        private const string Light = "Light";
        private const string Dark = "Dark";
        private const string Verbose = "Verbose";
        private const string Info = "Info";
        public UserSettingsService()
        {
            // The flag is cleared and saved right after Upgrade, so the copy happens once. Without
            // the Save, the next start would upgrade again.
            if (Properties.Settings.Default.IsUpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.IsUpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
                  
            // The language is applied before subscribing, so this initial change is not written
            // back through the handler.
            TranslationSource.Instance.SetLanguage(GetLanguage());
            TranslationSource.Instance.CultureChanged += Instance_CultureChanged;

        }
        private void Instance_CultureChanged(object? sender, EventArgs e)
        {
            // Stores the new culture's native name, so GetLanguage later returns that display
            // name.
            if (TranslationSource.Instance.CurrentCulture?.NativeName is not null)
            {
                SetLanguage(TranslationSource.Instance.CurrentCulture?.NativeName ?? AppStrings.SystemLanguage);
            }

        }
        public void SetTheme(ApplicationTheme theme)
        {
            // Only Dark is stored as Dark, and every other theme value is saved as Light.
            var themeAsString = theme switch
            {
                ApplicationTheme.Dark => Dark,
                ApplicationTheme.Light => Light,
                _ => Light
            };
            Properties.Settings.Default.CurrentTheme = themeAsString;
            Properties.Settings.Default.Save();
        }

       

        public ApplicationTheme GetTheme()
        {
            var theme = Properties.Settings.Default.CurrentTheme switch
            {
                Light => ApplicationTheme.Light,
                Dark => ApplicationTheme.Dark,
                _ => ApplicationTheme.Light
            };
            return theme;
        }

        public void SetLogLevel(LogEventLevel logLevel)
        {
            // Information is saved as Info, and every other level is saved as Verbose. For
            // example, Warning is stored as Verbose and reads back as Verbose.
            var logLevelString = logLevel switch
            {
                LogEventLevel.Verbose => Verbose,
                LogEventLevel.Information => Info,
                _ => Verbose
            };
            Properties.Settings.Default.LogLevel = logLevelString;
            Properties.Settings.Default.Save();
        }

        public LogEventLevel GetLogLevel()
        {
            // The mapping is the reverse of SetLogLevel, so any stored string other than Info,
            // including an empty one, reads as Verbose.
            var logLevel = Properties.Settings.Default.LogLevel switch
            {
                Verbose => LogEventLevel.Verbose,
                Info => LogEventLevel.Information,
                _ => LogEventLevel.Verbose
            };
            return logLevel;
        }

        public void SetLanguage(string language)
        {
            Properties.Settings.Default.Language = language;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns the stored string unchanged, which may be a native culture name written by the
        /// culture handler.
        /// </summary>
        public string GetLanguage()
        {
            var lang = Properties.Settings.Default.Language;
            return lang;
        }



        public void SetFontSize(double fontSize)
        {
            Properties.Settings.Default.FontSize = fontSize;
            Properties.Settings.Default.Save();
        }

        public double GetFontSize()
        {
            return Properties.Settings.Default.FontSize;
            
        }

        /// <summary>
        /// Like the other setters, each call saves the whole settings store immediately.
        /// </summary>
        public void SetLastLoaded(DateTime lastLoaded)
        {
            Properties.Settings.Default.LastLoaded = lastLoaded;
            Properties.Settings.Default.Save();
        }

        public DateTime GetLastLoaded()
        {
            return Properties.Settings.Default.LastLoaded;
        }

        public void SetSyncFilesOnStartUp(bool value)
        {
            Properties.Settings.Default.SyncFilesOnStartUp = value;
            Properties.Settings.Default.Save();
        }

        public bool GetSyncFilesOnStartUp()
        {
            return Properties.Settings.Default.SyncFilesOnStartUp;
        }
    }
}
