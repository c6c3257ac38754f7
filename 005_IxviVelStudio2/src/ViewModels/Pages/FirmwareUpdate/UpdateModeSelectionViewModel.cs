/*
 * Lets the user pick automatic or manual firmware update for a drive before moving on. Setting
 * Drive checks whether the bundled firmware folder for the drive's generation holds any files and,
 * if it holds none, disables the automatic option and forces manual selection. Next then resolves
 * the matching page from the service provider, attaches the drive and navigates to it on the
 * dispatcher; Previous goes back.
 */
using System;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;
using Wpf.Ui;

namespace IxviVelStudio2.ViewModels.Pages.FirmwareUpdate
{
    public partial class UpdateModeSelectionViewModel : ObservableObject
    {
        private readonly INavigationService _navigationService;
        private readonly IServiceProvider _services;
        private readonly IDispatcherService _dispatcherService;

        public UpdateModeSelectionViewModel(INavigationService navigationService, IServiceProvider services,
            IDispatcherService dispatcherService)
        {
            _navigationService = navigationService;
            _services = services;
            _dispatcherService = dispatcherService;
        }

        [ObservableProperty]
        private bool _automaticEnabled;

        [ObservableProperty]
        private bool _automaticSelected;

        private IDrive _drive;

        [ObservableProperty]
        private bool _manualSelected = true;

        public IDrive Drive
        {
            get => _drive;
            set
            {
                _drive = value;
                if (Drive is OptiDriveLegacy)
                {
                    // Legacy drives use the Gen2 firmware folder; automatic update is offered only
                    // if that folder holds at least one file.
                    AutomaticEnabled = new DirectoryInfo(OptiToolDirectories.Gen2DriveFirmware).GetFiles().Length != 0;
                }
                else if (Drive is OptiDrive)
                {
                    AutomaticEnabled = new DirectoryInfo(OptiToolDirectories.Gen3DriveFirmware).GetFiles().Length != 0;
                }

                // For other drive types AutomaticEnabled keeps its previous value; when it is
                // false, the selection is reset to manual so automatic is not left chosen while
                // disabled.
                if (AutomaticEnabled == false)
                {
                    ManualSelected = true;
                    AutomaticSelected = false;
                }
            }
        }

        [RelayCommand]
        private void Next()
        {
            // Throws when Next runs before Drive is set, and no page is opened.
            if (Drive is null)
            {
                throw new ArgumentNullException(nameof(Drive));
            }
            else
            {
                // If neither option is selected, the dispatched action does nothing.
                _dispatcherService.Invoke(() =>
                {
                    if (AutomaticSelected)
                    {
                        AutoFileSelection page = _services.GetRequiredService<AutoFileSelection>();
                        page.AttachDrive(Drive);
                        // Starts the automatic update on the resolved page before navigating to
                        // it.
                        page.ViewModel.AutomaticUpdateCommand.Execute(null);
                        _navigationService.Navigate(page.GetType());
                    }
                    else if (ManualSelected)
                    {
                        FileSelection page = _services.GetRequiredService<FileSelection>();
                        page.AttachDrive(Drive);
                        _navigationService.Navigate(page.GetType());
                    }
                });
            }
        }

        [RelayCommand]
        private void Previous()
        {
            _navigationService.GoBack();
        }
    }
}
