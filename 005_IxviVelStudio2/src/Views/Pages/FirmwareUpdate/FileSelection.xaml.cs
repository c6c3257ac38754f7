/*
 * Code-behind for a firmware-update page: it binds the page to its injected view model, passes the
 * attached drive on to it, and starts monitoring on load and stops it on unload.
 */
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;


namespace IxviVelStudio2.Views.Pages.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for FileSelection.xaml
    /// </summary>
    public partial class FileSelection : Page, INavigableView<FileSelectionViewModel>, IAttachableDrive
    {
        public FileSelectionViewModel ViewModel { get; }

        public FileSelection(FileSelectionViewModel viewModel)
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
            // Monitoring starts only if no monitor exists yet or the current one has stopped, so a
            // reload leaves a running one alone.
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
