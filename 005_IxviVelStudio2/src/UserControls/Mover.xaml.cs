/*
 * Wraps other content and shows arrows only while the mouse is over it. The ContentProperty
 * attribute sends child elements written in XAML into InnerContent. Mouse enter and leave switch
 * ArrowsVisibility between Visible and Collapsed, starting from Collapsed, and a change to either
 * property runs a layout pass.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for Mover.xaml
/// </summary>
[ContentProperty(nameof(InnerContent))]
public partial class Mover
{
    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register(
        nameof(InnerContent),
        typeof(object),
        typeof(Mover),
        new PropertyMetadata(default(object), PropertyChangedCallback)
    );

    public static readonly DependencyProperty ArrowsVisibilityProperty = DependencyProperty.Register(
        nameof(ArrowsVisibility),
        typeof(Visibility),
        typeof(Mover),
        new PropertyMetadata(Visibility.Collapsed, PropertyChangedCallback)
    );

    /// <summary>
    /// Shared by both properties; UpdateLayout runs any pending measure and arrange right away
    /// rather than waiting for the dispatcher.
    /// </summary>
    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Mover mover) mover.UpdateLayout();
    }


    public Mover()
    {
        InitializeComponent();

        MouseEnter += Mover_MouseEnter;
        MouseLeave += Mover_MouseLeave;
    }

    /// <summary>
    /// These handlers set a local value, which replaces any binding on ArrowsVisibility the first
    /// time the mouse enters.
    /// </summary>
    private void Mover_MouseEnter(object sender, MouseEventArgs e)
    {
        ArrowsVisibility = Visibility.Visible;
    }

    private void Mover_MouseLeave(object sender, MouseEventArgs e)
    {
        ArrowsVisibility = Visibility.Collapsed;
    }

    public object InnerContent
    {
        get => GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    public Visibility ArrowsVisibility
    {
        get => (Visibility)GetValue(ArrowsVisibilityProperty);
        set => SetValue(ArrowsVisibilityProperty, value);
    }
}
