/*
 * Builds the communications settings window for one drive, gives its view model a close callback,
 * and turns off transparency in safe mode.
 */
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Windows;

public partial class CommunicationsSettings
{
    public CommunicationsSettings(IServiceProvider services, IDrive drive)
    {
        InitializeComponent();

        if (CommandLineArgsService.Instance.IsInSafeMode)
        {
            AllowsTransparency = false;
        }

        var vm = new CommunicationsSettingsViewModel(services, drive);
        DataContext = vm;
        vm.CloseWindow = Close;
    }
}
