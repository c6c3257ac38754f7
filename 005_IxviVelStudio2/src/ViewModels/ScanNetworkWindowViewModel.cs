/*
 * Exposes a close callback for the scan window and stops the drive scan when the window closes, by
 * resolving DriveScanningViewModel from the service provider.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.ViewModels.Pages.NetworkScan;
using System.ComponentModel;
using BelsaBex.Logging;

namespace IxviVelStudio2.ViewModels {
    public class ScanNetworkWindowViewModel : ObservableObject {
        private readonly IServiceProvider _services;
        public delegate void Close();
        /// <summary>
        /// Null until a caller assigns a handler, so callers must check it before invoking.
        /// </summary>
        public Close? CloseWindow;
        public ScanNetworkWindowViewModel(IServiceProvider services) {
            _services = services;
        }

        /// <summary>
        /// Stops the scan when the window is closed.
        /// </summary>
        public void OnWindowClosing(object? sender, CancelEventArgs e) {
            // GetRequiredService throws if DriveScanningViewModel is not registered.
            DriveScanningViewModel viewModel = _services.GetRequiredService<DriveScanningViewModel>();
            viewModel.StopScan();
        }

        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(ScanNetworkWindowViewModel));
    }
}
