/*
 * Binds the library list page to its view model and passes each hyperlink click on to the view
 * model, giving it the link's absolute URI.
 */
using IxviVelStudio2.ViewModels.Pages.Settings;
using System.Windows;
using System.Windows.Documents;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.Settings
{
    /// <summary>
    /// ThirdPartyLibraries.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdPartyLibraries : INavigableView<ThirdPartyLibrariesViewModel>
    {
        public ThirdPartyLibrariesViewModel ViewModel
        {
            get;
        }

        public ThirdPartyLibraries(ThirdPartyLibrariesViewModel vm)
        {
            ViewModel = vm;
            DataContext = vm;

            InitializeComponent();
        }

        /// <summary>
        /// Only a Hyperlink as the original source is acted on, but the event is marked handled
        /// either way so it stops bubbling.
        /// </summary>
        private void PackageClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Hyperlink link)
            {
                ViewModel.GotoUrl(link.NavigateUri.AbsoluteUri);
            }

            e.Handled = true;
        }
    }
}
