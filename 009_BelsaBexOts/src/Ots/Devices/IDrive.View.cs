using System.Threading.Tasks;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// What a drive's views ask of it: its texts' language, its file name, the option it is
    /// reached through, and the user defaults it keeps.
    /// </summary>
    public partial interface IDrive : IHasUserDeaults
    {
        /// <summary>
        /// Shows the texts of the drive's definition in the language, e.g. "de"; where the
        /// definition has no text in it, English.
        /// </summary>
        void UpdateLanguage(string languageCode);

        /// <summary>
        /// The name a file saved from this drive is offered under, without extension.
        /// </summary>
        string DefaultFileName { get; }

        /// <summary>
        /// The connected option the drive's link runs through (an Optistick or an Ethernet
        /// module); null for a direct link.
        /// </summary>
        IOption ConnectionOption { get; }

        /// <summary>
        /// Whether the drive's definition lets the user choose which parameters are shown.
        /// </summary>
        bool VisibleSetEnabled { get; }

        /// <summary>
        /// Makes the drive's present values its user defaults.
        /// </summary>
        Task SaveUserDefaults();

        /// <summary>
        /// Sets the drive's user defaults back to the factory defaults.
        /// </summary>
        Task ClearUserDefaults();
    }
}
