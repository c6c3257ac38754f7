using System;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The program version the update server offers, as its version.json gives it.
    /// </summary>
    public class AvailableVersionOnServer
    {
        public Version Version { get; set; }

        /// <summary>
        /// Where the notes of the changes in this version are; may be empty.
        /// </summary>
        public string ChangeNotesUrl { get; set; }

        /// <summary>
        /// The installer's file name in the server's Installer folder.
        /// </summary>
        public string InstallerFile { get; set; }
    }
}
