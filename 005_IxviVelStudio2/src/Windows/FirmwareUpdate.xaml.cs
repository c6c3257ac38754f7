/*
 * Hosts the firmware update flow for a drive in a navigation view and starts on the update mode
 * selection page once loaded. The window refuses to close while the drive reports that a firmware
 * update is in progress.
 */
using System.ComponentModel;
using System.Windows;
using BelsaBex.Ots.Devices;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;
using Wpf.Ui;

namespace IxviVelStudio2.Windows;

public partial class FirmwareUpdate: IAttachableDrive
{
    private readonly IServiceProvider _serviceProvider;
    
    public FirmwareUpdate(FirmwareUpdateViewModel vm, INavigationService navigationService, IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // DataContext is set before InitializeComponent, so bindings in the XAML find the view
        // model as soon as they are created.
        DataContext = vm;
        InitializeComponent();
        
        if (CommandLineArgsService.Instance.IsInSafeMode)
        {
            AllowsTransparency = false;
        }

        vm.CloseWindow = Close;
        Closing += FirmwareUpdate_Closing;

        navigationService.SetNavigationControl(MyNavView);
        MyNavView.SetServiceProvider(serviceProvider);
        Loaded += FirmwareUpdate_Loaded;
        MyNavView.BackRequested += MyNavView_BackRequested;
    }

    private void MyNavView_BackRequested(Wpf.Ui.Controls.NavigationView sender, RoutedEventArgs args)
    {
    }

    private void FirmwareUpdate_Closing(object? sender, CancelEventArgs e)
    {
        if (DataContext is FirmwareUpdateViewModel vm)
        {
            // The close is cancelled only while the update runs. At any other time, or without
            // this view model, the window closes.
            e.Cancel = vm.Drive.IsFirmwareUpdating;
        }
    }

    private void FirmwareUpdate_Loaded(object sender, RoutedEventArgs e)
    {
        var page = _serviceProvider.GetRequiredService<UpdateModeSelection>();
        if (DataContext is FirmwareUpdateViewModel vm)
        {
            // The page receives the drive held at load time; a later AttachDrive changes only the
            // view model's drive.
            page.AttachDrive(vm.Drive);
        }

        MyNavView.Navigate(page.GetType());
        MyNavView.IsPaneOpen = false;
    }

    public void AttachDrive(IDrive drive)
    {
        if(DataContext is FirmwareUpdateViewModel vm)
        {
            vm.Drive = drive;
        }
    }
}
