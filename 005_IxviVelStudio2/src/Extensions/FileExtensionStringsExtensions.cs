/*
 * Builds extension and description arrays from FileExtensionStrings for all files, parameter files
 * only, or scope files only. Each description method mirrors its extension method entry for entry,
 * so index i of both arrays refers to the same file type. Legacy entries are appended only when
 * the legacy extension string is non-blank.
 */
using IxviVelStudio2.Resources.Branding;

namespace IxviVelStudio2.Extensions;

internal static class FileExtensionStringsExtensions
{
    public static string[] GetAvailableExtensions()
    {
        var list = new List<string>()
        {
            FileExtensionStrings.ScopePlotExtension,
            FileExtensionStrings.ParameterExtension
        };

        // Null or blank legacy extensions are left out, so no empty entry is returned.
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension))
        {
            list.Add(FileExtensionStrings.LegacyParameterExtension);
        }
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension))
        {
            list.Add(FileExtensionStrings.LegacyScopeExtension);
        }

        return list.ToArray();
    } 
    
    public static string[] GetAvailableExtensionDescriptions()
    {
        var list = new List<string>()
        {
            FileExtensionStrings.ScopePlotDesc,
            FileExtensionStrings.ParameterDesc
        };

        // The check is on the legacy extension, not the description, so this array keeps the same
        // length and order as GetAvailableExtensions. For example, a blank legacy parameter
        // extension and a set legacy scope extension give [scope, parameter, legacy scope] in both
        // arrays.
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension))
        {
            list.Add(FileExtensionStrings.LegacyParameterDesc);
        }
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension))
        {
            list.Add(FileExtensionStrings.LegacyScopeDesc);
        }

        return list.ToArray();
    }
    
    public static string[] GetAvailableExtensionsParameter()
    {
        var list = new List<string>()
        {
            FileExtensionStrings.ParameterExtension
        };

        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension))
        {
            list.Add(FileExtensionStrings.LegacyParameterExtension);
        }

        return list.ToArray();
    }

    public static string[] GetAvailableExtensionDescriptionsParameter()
    {
        var list = new List<string>()
        {
            FileExtensionStrings.ParameterDesc
        };

        // Uses the same extension-based check as the parameter extension list, which keeps both
        // arrays aligned.
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyParameterExtension))
        {
            list.Add(FileExtensionStrings.LegacyParameterDesc);
        }

        return list.ToArray();
    }
    
    public static string[] GetAvailableExtensionsScope()
    {
        var list = new List<string>()
        {
            FileExtensionStrings.ScopePlotExtension
        };

        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension))
        {
            list.Add(FileExtensionStrings.LegacyScopeExtension);
        }

        return list.ToArray();
    }

    public static string[] GetAvailableExtensionDescriptionsScope()
    {
        var list = new List<string>()
        {
            FileExtensionStrings.ScopePlotDesc
        };

        // Checks the scope extension, not the description, to match GetAvailableExtensionsScope.
        if (!string.IsNullOrWhiteSpace(FileExtensionStrings.LegacyScopeExtension))
        {
            list.Add(FileExtensionStrings.LegacyScopeDesc);
        }

        return list.ToArray();
    }
}
