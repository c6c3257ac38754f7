using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaBex.Ots.Parameters;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// What the drives of every generation give their views: the language of the definition's
    /// texts, the file name, the option the link runs through, and the user defaults kept in the
    /// drive. Saving and clearing the user defaults is done by each generation's protocol.
    /// </summary>
    public abstract partial class DriveBase : INotifyPropertyChanged
    {
        #region Fields
        private bool _hasUserDefaults;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        public bool HasUserDefaults
        {
            get => _hasUserDefaults;
            internal set
            {
                if (_hasUserDefaults == value)
                {
                    return;
                }
                _hasUserDefaults = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasUserDefaults)));
            }
        }

        /// <summary>
        /// The drive type and, if it has one, the drive's name, without the characters a file
        /// name cannot hold.
        /// </summary>
        public string DefaultFileName
        {
            get
            {
                var name = string.IsNullOrWhiteSpace(Name) ? DriveTypeName : $"{DriveTypeName} {Name}";
                return string.Concat(name.Split(Path.GetInvalidFileNameChars())).Trim();
            }
        }

        /// <summary>
        /// The Optistick or Ethernet module among the connected options whose link is the drive's.
        /// </summary>
        public IOption ConnectionOption => ConnectedOptions.FirstOrDefault(o => o is OptiStickLegacy or EthernetModule
                                                                                && o.ConnectionAddress.HasValue && o.ConnectionAddress == ConnectionAddress);

        /// <summary>
        /// Set where a group of the definition offers the change of visibility.
        /// </summary>
        public bool VisibleSetEnabled => Definition.ParameterDefinition?.ParameterSet?.Any(g => g.ShowChangeVisibilityOption) ?? false;
        #endregion

        #region Methods
        /// <summary>
        /// The parameters take the language's texts; the drive control then tells its listeners
        /// (the dashboard reloads its values).
        /// </summary>
        public void UpdateLanguage(string languageCode)
        {
            ((ParameterManager)ParameterManager).UpdateLanguage(languageCode);
            (_driveControl as Services.DriveControlService)?.OnCultureChanged();
        }

        /// <summary>
        /// The drive keeps its present values as its user defaults; the parameters take them too.
        /// </summary>
        public async Task SaveUserDefaults()
        {
            await SaveUserDefaultsAsync().ConfigureAwait(false);
            foreach (var parameter in ParameterManager.Parameters)
            {
                parameter.UserDefaultRaw = parameter.ValueRaw;
            }
            HasUserDefaults = true;
        }

        /// <summary>
        /// The drive's user defaults become its factory defaults again; the parameters' too.
        /// </summary>
        public async Task ClearUserDefaults()
        {
            await ClearUserDefaultsAsync().ConfigureAwait(false);
            foreach (var parameter in ParameterManager.Parameters)
            {
                parameter.UserDefaultRaw = parameter.FactoryDefaultRaw;
            }
            HasUserDefaults = false;
        }

        protected abstract Task SaveUserDefaultsAsync();

        protected abstract Task ClearUserDefaultsAsync();
        #endregion
    }
}
