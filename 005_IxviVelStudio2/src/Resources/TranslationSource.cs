/*
 * Singleton that registers string resource classes, keeps the selectable language list, and serves
 * localized strings through an indexer keyed as "BaseName.Key". The constructor registers resource
 * types, adds the system-language entry first, then the branded languages, and finally applies the
 * system culture. A culture change sets the thread cultures, pushes the culture into the
 * CultureInfo properties of every registered resource type, then raises PropertyChanged and
 * CultureChanged so bindings and listeners refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Resources.Strings;
using BelsaBex.Logging;

namespace IxviVelStudio2.Resources;

public sealed class TranslationSource : INotifyPropertyChanged
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(TranslationSource));
    private CultureInfo? _currentCulture;

    /// <summary>
    /// Maps a display name (a native culture name or the system-language label) to a culture name;
    /// TakeSystemLanguage relies on the system entry being the first one enumerated.
    /// </summary>
    private readonly Dictionary<string, string> _cultureDictionary = new();
    public List<string> SupportedLanguages { get; } = new();

    private readonly List<Type> _resourceTypes = new();

    public static TranslationSource Instance { get; } = new();

    private TranslationSource()
    {
        _cultureDictionary.Clear();
        _resourceTypes.Clear();
        resourceManagerDictionary.Clear();

        AddResourceType(typeof(AppStrings));
        AddResourceType(typeof(ErrorMessageStrings));
        AddResourceType(typeof(EipIdentityStates));
        AddResourceType(typeof(EipDeviceTypeStrings));

        // Must run before the branded languages are added so the system entry comes first in both
        // the list and the dictionary.
        AddSystemLanguage();

        //filter the supported languages
        foreach (var language in Branding.BrandStrings.SupportedLanguages.Split(','))
        {
            // An unknown code makes the CultureInfo constructor throw; any exception is logged and
            // that language is skipped.
            try
            {
                AddSupportedLanguages(language.Trim());
            }
            catch
            {
                Log.LogError("Invalid language code {l}", language);
            }
        }

        if (SupportedLanguages.Count == 0)
        {
            AddSupportedLanguages("en");
        }

        SetTranslationSourceToSystem();
    }

    public void SetTranslationSourceToSystem()
    {
        UpdateCulture(TakeSystemLanguage());
    }

    public string SelectedNativeName { get; private set; }

    public string? this[string key]
    {
        get
        {
            // Example: "AppStrings.Title" splits into "AppStrings" and "Title"; the base name
            // resolves to the single registered base name containing "AppStrings", and Title is
            // read in the current culture.
            var (bn, kn) = SplitName(key);
            var baseName = GetFullBaseNameBasedOffPartial(bn);
            string? returnValue = null;
            if (baseName != null && resourceManagerDictionary.TryGetValue(baseName, out var rm))
                returnValue = rm.GetString(kn, CurrentCulture);
            // Falls back to the key itself when the base name is missing or ambiguous or the
            // string is not found.
            return returnValue ?? key;
        }
    }

    public CultureInfo? CurrentCulture
    {
        get => _currentCulture;
        private set
        {
            // Skips notification when the same culture is applied again, so bindings are not
            // refreshed needlessly.
            if (Equals(_currentCulture, value)) return;

            _currentCulture = value;
            // An empty property name tells WPF that all properties changed, which makes every
            // indexer binding re-read its string.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            CultureChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public void AddSupportedLanguages(string name)
    {
        var nativeName = new CultureInfo(name).NativeName;
        SupportedLanguages.Add(nativeName);
        // TryAdd keeps the first culture for a repeated native name, but the list still receives
        // the repeated display name.
        _cultureDictionary.TryAdd(nativeName, name);
    }

    private void AddSystemLanguage()
    {
        var systemCulture = Thread.CurrentThread.CurrentCulture;

        Log.LogInformation("Detected system culture is {name} ({nativeName})",
            systemCulture.Name,
            systemCulture.NativeName);


        SupportedLanguages.Add(AppStrings.SystemLanguage);
        _cultureDictionary.TryAdd(AppStrings.SystemLanguage, systemCulture.Name);
    }

    private CultureInfo TakeSystemLanguage()
    {
        return CultureInfo.GetCultureInfo(_cultureDictionary.First().Value);
    }

    public void SetLanguage(string nativeName)
    {
        // An unrecognised display name falls back to the system culture instead of failing.
        if (_cultureDictionary.TryGetValue(nativeName, out var cn))
        {
            SelectedNativeName = nativeName;
            var culture = new CultureInfo(cn);
            Log.LogInformation("updating application culture to {name} ({nativeName})", culture.Name, culture.NativeName);
            UpdateCulture(culture);
        }
        else
        {
            SelectedNativeName = AppStrings.SystemLanguage;
            SetTranslationSourceToSystem();
            Log.LogWarning("FAILED updating application culture to {nativeName} setting to SYSTEM CULTURE", nativeName);
        }
    }

    private void UpdateCulture(CultureInfo newCulture)
    {
        // Thread and resource cultures are updated before CurrentCulture raises its events, so
        // handlers already see the new culture.
        UpdateThreadCultures(newCulture);
        UpdateCultures(newCulture);
        CurrentCulture = newCulture;
    }

    private static void UpdateThreadCultures(CultureInfo newCulture)
    {
        Thread.CurrentThread.CurrentCulture = newCulture;
        Thread.CurrentThread.CurrentUICulture = newCulture;
    }

    public event EventHandler? CultureChanged;

    private readonly Dictionary<string, ResourceManager> resourceManagerDictionary = new();

    /// <summary>
    /// This is designed to take a Partial Base name and attempt to return the Full Base name
    /// if only one is found, then it can be used to access the string.
    /// This ensure that if the base names change the code does not need to be modified
    /// Example:
    ///     IxviVelStudio2.Resources.Strings.APPState -> APPState
    ///     IxviVelStudio2.Resources.Strings.AppStrings -> AppStrings
    /// </summary>
    public string? GetFullBaseNameBasedOffPartial(string partialBaseName)
    {
        if (string.IsNullOrWhiteSpace(partialBaseName)) return null;
        // Substring match: "AppStrings" finds one key, while a broad fragment such as "Strings"
        // matches several keys and yields null.
        var items = resourceManagerDictionary.Keys.Where(k => k.Contains(partialBaseName));

        var enumerable = items as string[] ?? items.ToArray();
        //if there are None or more than one, no match
        if (enumerable.Length != 1) return null;
        return enumerable[0];
    }

    private void AddResourceManager(ResourceManager resourceManager)
    {
        // Keyed by BaseName; a second manager with the same base name is ignored.
        resourceManagerDictionary.TryAdd(resourceManager.BaseName, resourceManager);
    }

    public void AddResourceType(Type info)
    {
        _resourceTypes.Add(info);

        // Reads the first public ResourceManager property with no instance, as resource classes
        // expose it statically; a type without one still gets culture updates but adds nothing to
        // lookups.
        var resourceManager = GetFromType<ResourceManager>(info);
        if (resourceManager != null)
            AddResourceManager(resourceManager);
    }

    private void UpdateCultures(CultureInfo newValue)
    {
        foreach (var resourceInfo in _resourceTypes)
        {
            // Every CultureInfo-typed property of each resource type receives the new culture, so
            // its generated accessors read that language.
            foreach (var p in resourceInfo.GetProperties())
            {
                //find all CultureInfo properties and set it to the new one
                if (p.PropertyType == typeof(CultureInfo))
                    p.SetValue(resourceInfo, newValue);
            }
        }
    }

    private static T? GetFromType<T>(Type info) where T : class
    {
        return info.GetProperties()
            .Where(p => p.PropertyType == typeof(T))
            .Select(p => p.GetValue(info) as T)
            .FirstOrDefault();
    }

    private static (string bn, string kn) SplitName(string name)
    {
        // Splits at the last dot: "A.B.Key" gives ("A.B", "Key"), and "Key" gives an empty base
        // name, which later resolves to null.
        var index = name.LastIndexOf('.');
        if (index < 0) return (string.Empty, name);
        var key = name.Substring(index + 1);
        var bn = name.Substring(0, index);
        return (bn, key);
    }
}
