/*
 * Code-behind for a firmware-update page that binds to its injected view model and forwards the
 * drive passed to AttachDrive on to it, with no event handling of its own.
 */
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for Finished.xaml
    /// </summary>
    public partial class Finished : Page, INavigableView<FinishedViewModel>, IAttachableDrive
    {
        public FinishedViewModel ViewModel { get; }

        public Finished(FinishedViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();

        }

        public void AttachDrive(BelsaBex.Ots.Devices.IDrive drive)
        {
            ViewModel.Drive = drive;
        }
    }
}
