// Stand-in for WPF-UI's simple controls in Wpf.Ui.Controls: each is the plain WPF control it builds on.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>A plain window; the title bar stays the system's own.</summary>
public class FluentWindow : Window
{
    public static readonly DependencyProperty ExtendsContentIntoTitleBarProperty =
        DependencyProperty.Register(nameof(ExtendsContentIntoTitleBar), typeof(bool), typeof(FluentWindow), new PropertyMetadata(false));

    public bool ExtendsContentIntoTitleBar
    {
        get => (bool)GetValue(ExtendsContentIntoTitleBarProperty);
        set => SetValue(ExtendsContentIntoTitleBarProperty, value);
    }
}

/// <summary>A bar showing a title with content at its trailing end.</summary>
public class TitleBar : System.Windows.Controls.Control
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(TitleBar), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TrailingContentProperty =
        DependencyProperty.Register(nameof(TrailingContent), typeof(object), typeof(TitleBar), new PropertyMetadata(null));

    static TitleBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(typeof(TitleBar)));
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public object? TrailingContent
    {
        get => GetValue(TrailingContentProperty);
        set => SetValue(TrailingContentProperty, value);
    }
}

/// <summary>A WPF button with an appearance and an icon that it holds.</summary>
public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty AppearanceProperty =
        DependencyProperty.Register(nameof(Appearance), typeof(ControlAppearance), typeof(Button), new PropertyMetadata(ControlAppearance.Primary));

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Button), new PropertyMetadata(null));

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}

/// <summary>A WPF text box with a placeholder text and an icon that it holds.</summary>
public class TextBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty PlaceholderTextProperty =
        DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(object), typeof(TextBox), new PropertyMetadata(null));

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}

/// <summary>A plain content control.</summary>
public class Card : System.Windows.Controls.ContentControl
{
}

/// <summary>An on/off switch, drawn as a check box.</summary>
public class ToggleSwitch : System.Windows.Controls.CheckBox
{
}

/// <summary>A plain WPF button.</summary>
public class HyperlinkButton : System.Windows.Controls.Button
{
}

/// <summary>Holds the symbol it names; no icon font is drawn.</summary>
public class SymbolIcon : System.Windows.Controls.TextBlock
{
    public static readonly DependencyProperty SymbolProperty =
        DependencyProperty.Register(nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon), new PropertyMetadata(SymbolRegular.Empty));

    public SymbolRegular Symbol
    {
        get => (SymbolRegular)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }
}

/// <summary>Lists the titles of the pages on the way to the current one.</summary>
public class BreadcrumbBar : System.Windows.Controls.ItemsControl
{
    public BreadcrumbBar()
    {
        var panel = new FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
        panel.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
        ItemsPanel = new System.Windows.Controls.ItemsPanelTemplate(panel);
    }
}
