/*
 * Ties the page to its injected view model: the constructor stores it, makes it the DataContext,
 * then loads the markup, and the page adds no logic of its own.
 */
using IxviVelStudio2.ViewModels.Pages.NetworkScan;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.NetworkScan
{
    /// <summary>
    /// ScanSetup.xaml 的交互逻辑
    /// </summary>
    public partial class ScanSetup : Page, INavigableView<ScanSetupViewModel>
    {
        public ScanSetupViewModel ViewModel
        {
            get;
        }

        public ScanSetup(ScanSetupViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();
        }
    }
}
