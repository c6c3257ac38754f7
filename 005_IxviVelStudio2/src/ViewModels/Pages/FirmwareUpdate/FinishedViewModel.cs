/*
 * Backs the last page of a firmware update: setting IsError switches the info bar between error
 * and success severity and caption, Status holds the message, and Close runs the close-window
 * callback of the firmware update view model taken from the service provider.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Resources.Strings;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.ViewModels.Pages.FirmwareUpdate
{
    public partial class FinishedViewModel : ObservableObject
    {
        private readonly IServiceProvider _services;

        public FinishedViewModel(IServiceProvider services)
        {
            _services = services;
        }

        public IDrive Drive { get; set; }

        [ObservableProperty]
        private bool _isError;

        [ObservableProperty]
        private InfoBarSeverity _severity = InfoBarSeverity.Success;

        [ObservableProperty]
        private string _status;

        [ObservableProperty]
        private string _title;

        [RelayCommand]
        private void Close()
        {
            _services.GetRequiredService<FirmwareUpdateViewModel>()?.CloseWindow?.Invoke();
        }

        /// <summary>
        /// Runs only when IsError really changes value; until then Title stays unset.
        /// </summary>
        partial void OnIsErrorChanged(bool value)
        {
            Severity = value ? InfoBarSeverity.Error : InfoBarSeverity.Success;
            Title = value ? AppStrings.ErrorCaption : AppStrings.Success;
        }
    }
}
