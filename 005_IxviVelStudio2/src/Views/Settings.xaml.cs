using IxviVelStudio2.ViewModels;
using System.Windows;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// A user control for managing application settings.
/// </summary>
public partial class Settings
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Settings"/> class.
    /// </summary>
    public Settings()
    {
        this.InitializeComponent();
        // The breadcrumb must be attached before any navigation so it records the first page.
        this.MyNavView.BreadcrumbBar = this.BreadcrumbBar;
        this.Loaded += this.Settings_Loaded;
    }

    /// <summary>
    /// Called when the settings view is loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void Settings_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is SettingsViewModel viewModel)
        {
            // The navigation control and service provider must both be set before Navigate,
            // because pages are resolved through that provider.
            viewModel.NavigationService.SetNavigationControl(this.MyNavView);
            this.MyNavView.SetServiceProvider(viewModel.ServiceProvider);
            // Opens the first settings entry by default. Indexing throws if AvailableSettings is
            // empty. An entry that is not a NavigationViewItem leaves the view unnavigated.
            Type? correct = (viewModel.AvailableSettings[0] as NavigationViewItem)?.TargetPageType;
            if (correct is not null)
                this.MyNavView.Navigate(correct, null);
        }
    }
}
