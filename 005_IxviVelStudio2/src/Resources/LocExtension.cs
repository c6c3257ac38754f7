using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace IxviVelStudio2.Resources;

/// <summary>
/// Markup extension that binds a property to a translated string, so the text follows language
/// changes at runtime.
/// </summary>
public class LocExtension : MarkupExtension
{
    private readonly string _stringName;

    public LocExtension(string stringName)
    {
        _stringName = stringName;
    }

    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        var target = (serviceProvider as IProvideValueTarget)?.TargetObject;
        // Inside a template the target is WPF's shared placeholder. Returning the extension itself
        // makes WPF evaluate it again for each real instance.
        if (target?.GetType().Name == "SharedDp")
        {
            return this;
        }
        //get the first string in a "." delimited string
        var partialBaseName = _stringName.Split('.').FirstOrDefault();

        //if it does not exist, just return the string provided, and assume it is 
        //a fully built off constant from the strings
        if (string.IsNullOrWhiteSpace(partialBaseName))
            return _stringName;

        //search for the base name based off the partial base name
        var baseName = TranslationSource.Instance.GetFullBaseNameBasedOffPartial(partialBaseName);

        // The indexer path uses the full base name, so "AppStrings.Title" resolves against
        // whichever resource base name ends in or contains "AppStrings".
        var binding = new Binding
        {
            Mode = BindingMode.OneWay,
            Path = new PropertyPath($@"[{_stringName.Replace(partialBaseName, baseName)}]"),
            Source = TranslationSource.Instance,
            //if the string does not exist, just return the string name
            FallbackValue = _stringName,
        };
        // TranslationSource raises PropertyChanged with an empty name, which refreshes this
        // indexer binding on every culture change.
        return binding.ProvideValue(serviceProvider);
    }
}
