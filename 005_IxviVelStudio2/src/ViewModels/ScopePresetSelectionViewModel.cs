/*
 * Backs a preset picker in which each settings file is wrapped once with its localized name at
 * construction. Choosing a file rebuilds ChannelNames from the available channels that match that
 * file's channels, and CanSelect is raised whenever the selection changes so a confirm action can
 * follow it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using BelsaBex.Communications.Scope;
using BelsaBex.Ots.Scope;
using BelsaBex.UserFiles.OTP;

using IxviVelStudio2.Extensions;

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxviVelStudio2.ViewModels
{
    public partial class ScopePresetSelectionViewModel : ObservableObject
    {
        private readonly IScopeChannel[] _availableChannels;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanSelect))]
        private ScopeConfigSettingsFileWrapper? _selectedFile;

        public ObservableCollection<ScopeConfigSettingsFileWrapper> ConfigFiles { get; private set; }
        public ObservableCollection<string> ChannelNames { get; } = new ObservableCollection<string>();

        public ScopePresetSelectionViewModel(IEnumerable<ScopeConfigSettingsFile> configFiles, IScopeChannel[] availableChannels)
        {
            _availableChannels = availableChannels;
            ConfigFiles = new ObservableCollection<ScopeConfigSettingsFileWrapper>();
            foreach (var cf in configFiles)
            {
                ConfigFiles.Add(new ScopeConfigSettingsFileWrapper(cf, cf.GetName()));
            }
        }

        public bool CanSelect
        {
            get
            {
                return SelectedFile != null;
            }
        }

        /// <summary>
        /// Runs after SelectedFile changes, and the list is cleared first so a null selection
        /// leaves it empty.
        /// </summary>
        partial void OnSelectedFileChanged(ScopeConfigSettingsFileWrapper? value)
        {
            ChannelNames.Clear();

            if (value == null)
            {
                return;
            }

            foreach (var channel in value.File.Channels)
            {
                // Reset for each file channel so a match from the previous channel is not reused.
                IScopeChannel? matchedChannel = null;
                foreach(var c in _availableChannels)
                {
                    // FilterAndMatchChannel may set matchedChannel through the ref argument, and a
                    // false return ends the search over the remaining available channels for this
                    // file channel.
                    if(!c.FilterAndMatchChannel(channel, ref matchedChannel))
                    {
                        break;
                    }
                }
                
                if (matchedChannel != null)
                {
                    ChannelNames.Add(matchedChannel.Name);
                }
            }
        }
    }

    public record ScopeConfigSettingsFileWrapper(ScopeConfigSettingsFile File, string Name)
    { }
}
