/*
 * Code-behind for a firmware-update page that runs the view model's update command once the page
 * has loaded and forwards the drive given to AttachDrive to the view model.
 */
using IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;
using Wpf.Ui.Controls;
using Cursors = System.Windows.Input.Cursors;

namespace IxviVelStudio2.Views.Pages.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for Updating.xaml
    /// </summary>
    public partial class Updating : Page, INavigableView<UpdatingViewModel>, IAttachableDrive
    {
        public UpdatingViewModel ViewModel { get; }

        public Updating(UpdatingViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();
            Loaded += Updating_Loaded;

            // A local null cursor overrides any style-set cursor, so the button shows the cursor
            // inherited from its parent.
            CancelButton.Cursor = null;
        }

        private void Updating_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateCommand.Execute(null);
        }

        public void AttachDrive(BelsaBex.Ots.Devices.IDrive drive)
        {
            ViewModel.Drive = drive;
        }
    }
}
