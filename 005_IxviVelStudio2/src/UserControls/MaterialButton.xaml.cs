/*
 * A Wpf.Ui Button whose Icon is re-declared as a plain string dependency property, with no
 * default, so it is null until set.
 */
using System.ComponentModel;
using System.Windows;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for MaterialButton.xaml
/// </summary>
public class MaterialButton : Button
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon),
        typeof(string),
        typeof(MaterialButton)
    );

    /// <summary>
    /// Because new hides rather than overrides, code holding the Wpf.Ui Button type still reaches
    /// the base Icon member.
    /// </summary>
    [Bindable(true)]
    [Category("Appearance")]
    public new string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
