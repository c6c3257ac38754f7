/*
 * A Button that adds two appearance properties for its template: whether a chevron is shown, which
 * defaults to true, and an icon string, which defaults to null. It adds no behaviour beyond
 * Button's own click and command handling.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for MaterialActionCard.xaml
/// </summary>
public class MaterialActionCard : Button
{
    public static readonly DependencyProperty IsChevronVisibleProperty = DependencyProperty.Register(
        nameof(IsChevronVisible),
        typeof(bool),
        typeof(MaterialActionCard),
        new PropertyMetadata(true)
    );

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon),
        typeof(string),
        typeof(MaterialActionCard),
        new PropertyMetadata(default(string))
    );

    /// <summary>
    /// Bindable and Category are metadata for designers and property grids; binding works through
    /// the dependency property with or without them.
    /// </summary>
    [Bindable(true)]
    [Category("Appearance")]
    public bool IsChevronVisible
    {
        get => (bool)GetValue(IsChevronVisibleProperty);
        set => SetValue(IsChevronVisibleProperty, value);
    }

    [Bindable(true)]
    [Category("Appearance")]
    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
