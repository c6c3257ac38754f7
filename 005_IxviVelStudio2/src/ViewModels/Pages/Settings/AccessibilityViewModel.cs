using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.ViewModels.Pages.Settings
{
    /// <summary>
    /// Provides configurable UI and display settings for the IxviVel Pro applicaiton.
    /// </summary>
    public partial class AccessibilityViewModel : ObservableObject
    {
        #region Lifecycle
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessibilityViewModel"/>
        /// </summary>
        /// <param name="userSettings">
        /// Provides access to get and save user configurable settings.
        /// </param>
        public AccessibilityViewModel(IUserSettingsService userSettings)
        {
            _userSettings = userSettings;

            // The resource may be missing or hold a non-numeric value; ToString() plus TryParse
            // then falls back to the default instead of throwing.
            if (double.TryParse(Application.Current.Resources["GlobalFontSize"]?.ToString(), out var fontSize))
            {
                CurrentTextSize = fontSize;
            }
            else
            {
                CurrentTextSize = DefaultTextSize;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// The default text size for the UI.
        /// </summary>
        public const double DefaultTextSize = 14.0;

        /// <summary>
        /// The source generator creates the public CurrentTextSize property with change
        /// notification from this field.
        /// </summary>
        [ObservableProperty]
        private double _currentTextSize;

        private readonly IUserSettingsService _userSettings;
        #endregion

        #region Commands
        /// <summary>
        /// Applies the new text size as the global font-size.
        /// </summary>
        [RelayCommand]
        private void ApplyNewTextSize()
        {
            // Setting the shared resource resizes text in every view bound to GlobalFontSize at
            // once, before the value is persisted.
            Application.Current.Resources["GlobalFontSize"] = CurrentTextSize;
            _userSettings.SetFontSize(CurrentTextSize);
        }

        /// <summary>
        /// Resets the font-size to the application default.
        /// </summary>
        [RelayCommand]
        private void DefaultFontSize()
        {
            // Assigning through the generated property raises change notification, so a bound
            // slider or box shows 14 again.
            CurrentTextSize = DefaultTextSize;
            // The resource is updated as well, because resetting the bound value alone does not
            // change the displayed text size.
            Application.Current.Resources["GlobalFontSize"] = CurrentTextSize;
            _userSettings.SetFontSize(CurrentTextSize);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the maximum text size.
        /// </summary>
        public double MaxTextSize => 30;

        /// <summary>
        /// Gets the minimum text size.
        /// </summary>
        public double MinTextSize => 10;
        #endregion
    }
}
