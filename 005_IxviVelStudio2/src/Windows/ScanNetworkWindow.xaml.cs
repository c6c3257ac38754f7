using Wpf.Ui;
using System.Windows;
using System;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Views.Pages.NetworkScan;
using IxviVelStudio2.Services;
using Microsoft.Extensions.DependencyInjection;

namespace IxviVelStudio2.Windows
{
    /// <summary>
    /// Window wrapper for scanning network functionality
    /// </summary>
    public partial class ScanNetworkWindow
    {
        /// <summary>
        /// Kept so the Loaded handler can resolve the scan setup page after construction.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public ScanNetworkWindow(ScanNetworkWindowViewModel vm, INavigationService navigationService, IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            DataContext = vm;

            InitializeComponent();

            if (CommandLineArgsService.Instance.IsInSafeMode)
                AllowsTransparency = false;

            // The navigation service must be bound to this window's view before any page is
            // navigated to.
            navigationService.SetNavigationControl(MyNavView);
            MyNavView.SetServiceProvider(serviceProvider);

            // The view model closes the window through this delegate rather than holding a window
            // reference.
            vm.CloseWindow = new ScanNetworkWindowViewModel.Close(Close);
            Closing += vm.OnWindowClosing;
            Loaded += ScanNetworkWindow_Loaded;
        }

        /// <summary>
        /// Controls whether discovered drives should be added to the project
        /// </summary>
        public bool AddDrivesToProject { get; set; } = true;

        /// <summary>
        /// Runs on Loaded so the navigation view is ready and AddDrivesToProject, set by the caller
        /// after construction, is already applied.
        /// </summary>
        private void ScanNetworkWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigate to the scan setup page - using GetRequiredService to ensure proper DI
            var scanSetupPage = _serviceProvider.GetRequiredService<ScanSetup>();

            // Pass the AddDrivesToProject setting to the page
            scanSetupPage.ViewModel.AddToProject = AddDrivesToProject;

            // Navigation is by type, so the page instance given the setting above must be the one
            // the provider returns again here.
            MyNavView.Navigate(scanSetupPage.GetType());
            MyNavView.IsPaneOpen = false;
        }
    }
}
