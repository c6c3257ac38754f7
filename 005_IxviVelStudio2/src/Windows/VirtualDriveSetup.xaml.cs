/*
 * Hosts the virtual drive setup view, binds it to its view model, turns off transparency in safe
 * mode and lets the view model close the window through its CloseWindow delegate.
 */
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Windows
{
    /// <summary>
    /// Interaction logic for VirtualDriveSetup.xaml
    /// </summary>
    public partial class VirtualDriveSetup
    {
        public VirtualDriveSetup(VirtualDriveSetupViewModel vm)
        {
            DataContext = vm;

            InitializeComponent();

            if (CommandLineArgsService.Instance.IsInSafeMode)
                AllowsTransparency = false;

            vm.CloseWindow = new Close(this.Close);
        }
    }
}
