/*
 * Code-behind for a navigable page that keeps the injected view model in ViewModel and sets it as
 * DataContext before InitializeComponent, so the markup's bindings resolve against it from the
 * start.
 */
using IxviVelStudio2.ViewModels.Pages.NetworkScan;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.NetworkScan
{
    /// <summary>
    /// DriveScanning.xaml 的交互逻辑
    /// </summary>
    public partial class DriveScanning : Page, INavigableView<DriveScanningViewModel>
    {
        public DriveScanningViewModel ViewModel
        {
            get;
        }

        public DriveScanning(DriveScanningViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();
        }
    }
}
