/*
 * Code-behind for the general settings page that binds it to its view model and, after
 * InitializeComponent has created the named controls, shows ChangeNotesButton only when the
 * command line service reports dev mode.
 */
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels.Pages.Settings;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.Settings
{
    /// <summary>
    /// GeneralSettingsPage.xaml 的交互逻辑。
    /// </summary>
    public partial class GeneralSettingsPage : INavigableView<GeneralSettingsViewModel>
    {
        public GeneralSettingsViewModel ViewModel
        {
            get;
        }

        public GeneralSettingsPage(GeneralSettingsViewModel vm)
        {
            DataContext = vm;
            ViewModel = vm;

            InitializeComponent();

            // Hide dev button outside of dev build
            ChangeNotesButton.Visibility = CommandLineArgsService.Instance.IsInDevMode ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
