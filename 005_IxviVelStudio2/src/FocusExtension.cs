using System.Windows;

namespace IxviVelStudio2;

/// <summary>
/// Attached property that gives an element keyboard focus when it is set to true, once the
/// element is loaded.
/// </summary>
public static class FocusExtension
{
    public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
        "IsFocused", typeof(bool), typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedChanged));

    public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);

    public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);

    private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element || !(bool)e.NewValue)
        {
            return;
        }
        if (element.IsLoaded)
        {
            element.Focus();
        }
        else
        {
            element.Loaded += FocusOnLoaded;
        }
    }

    private static void FocusOnLoaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        element.Loaded -= FocusOnLoaded;
        element.Focus();
    }
}
