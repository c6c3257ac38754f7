/*
 * Code-behind that exposes the injected view model through ViewModel for navigation and makes it
 * the binding context before loading the markup.
 */
using IxviVelStudio2.ViewModels.Pages.Settings;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.Settings
{
    /// <summary>
    /// AboutPage.xaml 的交互逻辑。
    /// </summary>
    public partial class AboutPage : INavigableView<AboutViewModel>
    {
        public AboutViewModel ViewModel
        {
            get;
        }

        public AboutPage(AboutViewModel vm)
        {
            ViewModel = vm;
            DataContext = vm;

            InitializeComponent();
        }
    }
}
