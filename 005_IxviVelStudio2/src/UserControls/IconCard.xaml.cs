/*
 * Declares the bindable properties of a card: a title, body text, an image, a command, a
 * background brush, and separate brushes for the title and the text. Each is a dependency property
 * whose wrapper only forwards to GetValue and SetValue, so styles, bindings and code all read and
 * write the same stored values. The two colour brushes default to black; the other five are
 * reference types registered without metadata, so they read as null until set.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for IconCard.xaml
/// </summary>
public partial class IconCard
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title),
        typeof(string),
        typeof(IconCard)
    );

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(IconCard)
    );

    public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
        nameof(ImageSource),
        typeof(ImageSource),
        typeof(IconCard)
    );

    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command),
        typeof(ICommand),
        typeof(IconCard)
    );

    public static readonly DependencyProperty ControlBackgroundProperty = DependencyProperty.Register(
        nameof(ControlBackground),
        typeof(Brush),
        typeof(IconCard)
    );

    /// <summary>
    /// Brushes.Black is a frozen, shared brush, so every card that keeps the default points at the
    /// same instance.
    /// </summary>
    public static readonly DependencyProperty TextColourProperty = DependencyProperty.Register(
        nameof(TextColour),
        typeof(Brush),
        typeof(IconCard),
        new PropertyMetadata(Brushes.Black)
    );

    public static readonly DependencyProperty TitleColourProperty = DependencyProperty.Register(
        nameof(TitleColour),
        typeof(Brush),
        typeof(IconCard),
        new PropertyMetadata(Brushes.Black)
    );

    public IconCard()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Bindings and styles set the value through TitleProperty and bypass this wrapper, so any
    /// logic placed here would not run for them; the same holds for every wrapper below.
    /// </summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public Brush ControlBackground
    {
        get => (Brush)GetValue(ControlBackgroundProperty);
        set => SetValue(ControlBackgroundProperty, value);
    }

    public Brush TitleColour
    {
        get => (Brush)GetValue(TitleColourProperty);
        set => SetValue(TitleColourProperty, value);
    }

    public Brush TextColour
    {
        get => (Brush)GetValue(TextColourProperty);
        set => SetValue(TextColourProperty, value);
    }
}
