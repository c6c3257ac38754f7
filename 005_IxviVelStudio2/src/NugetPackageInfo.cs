/*
 * Loads third-party package license details from an embedded JSON array and fills in gaps, so each
 * entry has a license link and a license type to display.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;

namespace IxviVelStudio2;

public class NugetPackageInfo
{
    public string PackageName { get; set; }
    
    public string PackageVersion { get; set; }
    
    public string PackageUrl { get; set; }
    
    public string? Copyright { get; set; }

    public string? Description { get; set; }

    public string LicenseUrl { get; set; }

    public string LicenseType { get; set; }

    public string[] Authors { get; set; } = [];

    /// <summary>
    /// Joins the authors with commas, so ["A", "B"] gives "A, B" and an empty array gives an empty
    /// string.
    /// </summary>
    public string AuthorString => string.Join(", ", Authors);

    public static NugetPackageInfo[]? ReadPackageInfoFile()
    {
        var assembly = Assembly.GetExecutingAssembly();

        // First throws if no embedded resource name contains this file name; a match anywhere in
        // the name is enough.
        string documentPath = assembly.GetManifestResourceNames().First(x => x.Contains("appLicense.json"));

        using var stream = assembly.GetManifestResourceStream(documentPath);
        if (stream == null)
            throw new FileNotFoundException("Could not find appLicense file");
        
        using var reader = new StreamReader(stream);

        // Default serializer options match JSON keys to property names case-sensitively. A literal
        // null document returns null and skips the defaults below.
        var info = JsonSerializer.Deserialize<NugetPackageInfo[]>(reader.ReadToEnd());
        if (info != null)
        {
            foreach (var item in info)
            {
                if (string.IsNullOrEmpty(item.LicenseUrl))
                {
                    item.LicenseUrl = item.PackageUrl;
                }

                if (string.IsNullOrEmpty(item.LicenseType))
                {
                    item.LicenseType = AppStrings.LicenseType;
                }
            }
        }

        return info;
    }
}
