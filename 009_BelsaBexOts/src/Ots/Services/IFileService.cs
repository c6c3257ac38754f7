using BelsaBex.DriveInstance;
using BelsaBex.ScopeInstance;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Opens and saves the program's files. Opening returns null for a file that is missing or
    /// cannot be read as that kind of file; saving writes to the file's own FilePath.
    /// </summary>
    public interface IFileService
    {
        ParameterFile OpenParameterFileFromPath(string filePath);

        ParamProgram OpenLegacyParameterFileFromPath(string filePath);

        ScopeFile OpenScopeFileFromPath(string filePath);

        ScopeProgram OpenLegacyScopeFileFromPath(string filePath);

        ScopeConfigSettingsFile OpenScopeSettingsFileFromPath(string filePath);

        void SaveParameterFileToPath(ParameterFile file);

        void SaveParameterFileToPath(ParamProgram file);

        void SaveScopeFileToPath(ScopeFile file);

        void SaveScopeSettingsToPath(ScopeConfigSettingsFile file);

        /// <summary>
        /// A new file name in the program's own folder under the user's temporary folder.
        /// </summary>
        string GetTempFilePath(string appName);
    }
}
