/*
 * Holds a settable drive and Close value for firmware updating, along with the service provider
 * passed to the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Ots.Devices;
using System;

namespace IxviVelStudio2.ViewModels
{
    public class FirmwareUpdateViewModel : ObservableObject
    {
        private readonly IServiceProvider _services;

        public FirmwareUpdateViewModel(IServiceProvider services)
        {
            _services = services;
        }

        public Close CloseWindow
        {
            get; set;
        }

        public IDrive Drive
        {
            get; set;
        }
    }
}
