/*
 * A Button used as a card, with three extra template properties: a header of any type, an icon
 * string and a corner radius. Header and Icon default to null and CornerRadius to zero on every
 * corner; the class adds no behaviour beyond Button.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for MaterialCardControl.xaml
/// </summary>
public class MaterialCardControl : Button
{
    /// <summary>
    /// Typed as object, so the header can be a string or any element.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header),
        typeof(object),
        typeof(MaterialCardControl),
        new PropertyMetadata(default(object))
    );

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon),
        typeof(string),
        typeof(MaterialCardControl),
        new PropertyMetadata(default(string))
    );

    /// <summary>
    /// A zero CornerRadius gives square corners until a value is set.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius),
        typeof(CornerRadius),
        typeof(MaterialCardControl),
        new PropertyMetadata(new CornerRadius(0))
    );

    [Bindable(true)]
    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    [Bindable(true)]
    [Category("Appearance")]
    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    [Bindable(true)]
    [Category("Appearance")]
    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
}
