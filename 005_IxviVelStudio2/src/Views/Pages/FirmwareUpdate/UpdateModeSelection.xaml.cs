/*
 * Code-behind for a firmware-update page that binds to its injected view model and forwards the
 * drive given to AttachDrive to it; the view model becomes the data context before
 * InitializeComponent runs, so bindings resolve as the markup loads.
 */
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for UpdateModeSelection.xaml
    /// </summary>
    public partial class UpdateModeSelection : Page, INavigableView<UpdateModeSelectionViewModel>, IAttachableDrive
    {
        public UpdateModeSelectionViewModel ViewModel { get; }

        public UpdateModeSelection(UpdateModeSelectionViewModel viewModel)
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
