/*
 * Code-behind for a navigable page that uses its injected view model as binding context and,
 * through IAttachableDrive, hands any drive a host attaches straight to that view model.
 */
using BelsaBex.Ots.Devices;
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.FirmwareUpdate
{
    public partial class AutoFileSelection : Page, INavigableView<AutoFileSelectionViewModel>, IAttachableDrive
    {
        public AutoFileSelectionViewModel ViewModel
        {
            get;
        }

        public AutoFileSelection(AutoFileSelectionViewModel vm)
        {
            ViewModel = vm;
            DataContext = ViewModel;

            InitializeComponent();

            // This must come after InitializeComponent, which creates CancelButton; a null Cursor
            // leaves the pointer to the parent elements.
            CancelButton.Cursor = null;
        }

        public void AttachDrive(IDrive drive)
        {
            ViewModel.Drive = drive;
        }
    }
}
