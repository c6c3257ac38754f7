/*
 * Code-behind for a firmware-update page that binds to its injected view model, forwards the
 * attached drive to it, and ties the view model's monitoring to the page being in the visual tree.
 */
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for UpdateSummary.xaml
    /// </summary>
    public partial class UpdateSummary : Page, INavigableView<UpdateSummaryViewModel>, IAttachableDrive
    {
        public UpdateSummaryViewModel ViewModel { get; }

        public UpdateSummary(UpdateSummaryViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        public void AttachDrive(BelsaBex.Ots.Devices.IDrive drive)
        {
            ViewModel.Drive = drive;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the start when a monitor already exists and is running, so loading the page
            // again does not restart it.
            if (ViewModel.ParameterMontor is null || !ViewModel.ParameterMontor.IsRunning)
            {
                ViewModel.StartMonitoring();
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StopMonitoring();
        }
    }
}
