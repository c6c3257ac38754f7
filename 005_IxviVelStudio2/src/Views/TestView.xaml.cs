/*
 * Hosts one offline drive in a dock tab and lists its scope channels for binding. The control is
 * its own DataContext. The drive is built from a fixed drive record only after the definition
 * repository raises FinishedInitialising, so Drive, ScopeChannels and SelectedChannel stay null
 * until then. Closing calls TidyUp and then asks the dock layout manager to remove this tab.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Scope;
using BelsaBex.UserFiles.OTP;
using BelsaBex.UserFiles;
using IxviVelStudio2;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaBex.Ots.Services;
using BelsaBex.Communications;
using System.ComponentModel;

namespace IxviVelStudio2.Views
{
    [ObservableObject]
    public partial class TestView : UserControl, ITabItem
    {
        public string Description { get; } = "Test view";

        public string FilePath { get; } = string.Empty;

        [ObservableProperty]
        private ObservableCollection<IScopeChannel> _scopeChannels;

        [ObservableProperty]
        private IScopeChannel _selectedChannel;

        [ObservableProperty]
        private IDrive _drive;

        public TestView()
        {
            InitializeComponent();
            // With the control as its own DataContext, XAML bindings reach ScopeChannels,
            // SelectedChannel and Drive directly.
            DataContext = this;

            var favs = AppHost.Instance.GetRequiredService<IParameterFavouritesService>();
            var lua = AppHost.Instance.GetRequiredService<ILuaServiceFactory>();
            var repro = AppHost.Instance.GetRequiredService<IDriveDefinitionRepro>();

            // The drive is built from the repository's definitions, so creation waits for this
            // event. The handler is never detached, so each raise builds a new Drive and resets
            // the channel list.
            repro.FinishedInitialising += (sender, args) =>
            {
                // Every version in the record is set to show only its major part through
                // NumberOfPartsToShow.
                Drive = DriveFactory.CreateFromFile(
                  repro,
                  favs,
                     lua.GetNewService(true),
                  new DriveRecord()
                  {
                      Generation = 3,
                      IoVersion = new IdlVersionXml(new IdlVersion("1.0.3.0")
                      {
                          NumberOfPartsToShow = VersionDisplay.Major
                      }),
                      PowerVersion = new IdlVersionXml(new IdlVersion("1.0.3.0")
                      {
                          NumberOfPartsToShow = VersionDisplay.Major
                      }),
                      DatabaseVersion = new IdlVersionXml(new IdlVersion("25.1.7")
                      {
                          NumberOfPartsToShow = VersionDisplay.Major
                      }),
                      DrivesActualDatabaseVersion = new IdlVersionXml(new IdlVersion("25.1.7")
                      {
                          NumberOfPartsToShow = VersionDisplay.Major
                      }),
                      IdCode = 0x300B,
                      Address = 1,
                      PowerUnit = PowerUnitXml.Rfe,
                      RatingCode = 0x2405,
                      SerialNumber = "01",
                      ProductModelCode = "BOB"
                  });
                // The channel list is read from the newly created drive. Last() throws
                // InvalidOperationException if the scope service returns no channels.
                ScopeChannels = new ObservableCollection<IScopeChannel>(Drive.ScopeService.GetAvailableScopeChannels());
                SelectedChannel = ScopeChannels.Last();
            };
        }

        public string Title => GetTabTitle();

        /// <summary>
        /// Id is a constant, so every instance of this view reports the same Id.
        /// </summary>
        public string Id => "TestID1";

        public bool IsDirty => false;

        public string ToolTip { get; } = "";

        /// <summary>
        /// IsDirty is always false, so saving completes at once with NothingToSave.
        /// </summary>
        public Task<SaveResult> SaveWorkAsync() => Task.FromResult(SaveResult.NothingToSave);

        public void TidyUp() { }

        private RelayCommand _closeCommand;
        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand => _closeCommand ??= new RelayCommand(Close);

        public OnlineMode OnlineMode => OnlineMode.Offline;

        public bool IsOnline => false;

        /// <summary>
        /// The title is recomputed on each read of Title.
        /// </summary>
        public string GetTabTitle() => TabExtension.CreateTabTitle(this);

        private void Close()
        {
            // TidyUp runs before the dock layout manager removes the tab.
            TidyUp();
            AppHost.Instance.GetRequiredService<IDockLayoutManager>().Close(this);
        }
    }
}
