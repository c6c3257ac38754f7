/*
 * Supplies the Settings tab: an ordered list of navigation entries, each pairing a localized title
 * and an icon with a settings page type. The constructor builds the list, and it is rebuilt
 * whenever the translation source reports a culture change, so the titles follow the current
 * language. The tab never reports unsaved work or an online connection, and saving always yields
 * NothingToSave. Closing runs the empty tidy-up step and then passes this view model to the
 * injected closer.
 */
namespace IxviVelStudio2.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using BelsaBex.Ots.Devices;
    using IxviVelStudio2.Project;
    using IxviVelStudio2.Services;
    using IxviVelStudio2.Views.Pages.Settings;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Wpf.Ui;
    using Wpf.Ui.Abstractions.Controls;
    using Wpf.Ui.Controls;
    public class SettingsViewModel : ObservableObject, ITabItem
    {
        public INavigationService NavigationService { get; }

        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Entries are added as object, and the whole collection is cleared and refilled on each
        /// rebuild, so views bound to it receive collection-change notifications rather than a new
        /// instance.
        /// </summary>
        public ObservableCollection<object> AvailableSettings { get; } = [];

        private readonly IViewCloser _viewCloser;
        private RelayCommand? _closeCommand;

        public SettingsViewModel(IViewCloser viewCloser,
             INavigationService navigationService,
             IServiceProvider serviceProvider)
        {
            NavigationService = navigationService;
            ServiceProvider = serviceProvider;
            _viewCloser = viewCloser;
            PopulateAvailableSettings();
            // Subscribed after the first fill, so only later culture changes trigger a rebuild.
            Resources.TranslationSource.Instance.CultureChanged += Instance_CultureChanged;
        }

        private void PopulateAvailableSettings()
        {
            // Clearing first keeps repeated calls from duplicating entries.
            AvailableSettings.Clear();
#pragma warning disable CA1416 // Validate platform compatibility

            AvailableSettings.Add(new NavigationViewItem(Resources.Strings.AppStrings.General,
                                SymbolRegular.Settings24,
                                typeof(GeneralSettingsPage)));
            AvailableSettings.Add(new NavigationViewItem(Resources.Strings.AppStrings.ThirdPartyLibs,
                                SymbolRegular.Library24,
                                typeof(ThirdPartyLibraries)));
            // In dev mode the Accessibility and Debug pages sit between Third-party libraries and
            // About, giving five entries instead of three.
            if (CommandLineArgsService.Instance.IsInDevMode)
            {
                AvailableSettings.Add(new NavigationViewItem(Resources.Strings.AppStrings.Accessibility,
                                    SymbolRegular.Accessibility24,
                                    typeof(AccessibilityPage)));
                AvailableSettings.Add(new NavigationViewItem(Resources.Strings.AppStrings.Debug,
                                    SymbolRegular.Bug16,
                                    typeof(DebugPage)));
            }
            AvailableSettings.Add(new NavigationViewItem(Resources.Strings.AppStrings.About,
                                SymbolRegular.Info24,
                                typeof(AboutPage)));
#pragma warning restore CA1416 // Validate platform compatibility
        }

        /// <summary>
        /// Re-populate the tab titles with the current Culture
        /// </summary>
        private void Instance_CultureChanged(object? sender, EventArgs e)
        {
            PopulateAvailableSettings();
        }

        /// <summary>
        /// Both read the localized string on every access, so a rebound view shows the current
        /// culture's text.
        /// </summary>
        public string Title => Description;

        public string Description => Resources.Strings.AppStrings.Settings;

        public string FilePath => string.Empty;

        public string Id => "Settings";

        public bool IsDirty => false;

        public string ToolTip => Resources.Strings.AppStrings.SettingsViewToolTip;

        /// <summary>
        /// Returns an already-completed task, so awaiting callers continue without waiting.
        /// </summary>
        public Task<SaveResult> SaveWorkAsync() => Task.FromResult(SaveResult.NothingToSave);

        public void TidyUp()
        { }

        /// <summary>
        /// Created on first access and reused for every later access.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??= new RelayCommand(Close);

        public OnlineMode OnlineMode => OnlineMode.Offline;

        public bool IsOnline => false;

        public string GetTabTitle()
        {
            return TabExtension.CreateTabTitle(this);
        }
        private void Close()
        {
            TidyUp();
            // Tidy-up runs before the closer is asked to remove this view model.
            _viewCloser.Close(this);
        }
    }
}
