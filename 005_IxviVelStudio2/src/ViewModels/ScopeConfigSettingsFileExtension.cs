/*
 * Picks a display name for a scope settings file: the name whose language code matches the current
 * UI culture (English when no culture is set), otherwise the first name, otherwise the file name
 * taken from its path.
 */
using System.IO;
using System.Linq;

using BelsaBex.UserFiles.OTP;

using IxviVelStudio2.Resources;

namespace IxviVelStudio2.ViewModels
{
    public static class ScopeConfigSettingsFileExtension
    {
        public static string GetName(this ScopeConfigSettingsFile file)
        {
            string currentLanguage = TranslationSource.Instance.CurrentCulture?.TwoLetterISOLanguageName ?? "en";
            if(file.Names.Count < 1)
            {
                return Path.GetFileName(file.FilePath);
            }

            return file.Names.FirstOrDefault((n) => n.LanguageCode == currentLanguage)?.Value ?? file.Names.First().Value;
        }
    }
}
