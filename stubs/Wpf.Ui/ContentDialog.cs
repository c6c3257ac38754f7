// Stand-in for WPF-UI's ContentDialog: a dialog shown inside a host ContentPresenter until one of its buttons is pressed.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

/// <summary>
/// Shows itself as the content of the host presenter; <see cref="ShowAsync"/> completes when a
/// button is pressed or the token is cancelled, and the presenter is emptied again.
/// </summary>
[TemplatePart(Name = "PART_PrimaryButton", Type = typeof(System.Windows.Controls.Button))]
[TemplatePart(Name = "PART_SecondaryButton", Type = typeof(System.Windows.Controls.Button))]
[TemplatePart(Name = "PART_CloseButton", Type = typeof(System.Windows.Controls.Button))]
public class ContentDialog : ContentControl
{
    public static readonly DependencyProperty TitleProperty = Register<object?>(nameof(Title), null);
    public static readonly DependencyProperty PrimaryButtonTextProperty = Register(nameof(PrimaryButtonText), string.Empty);
    public static readonly DependencyProperty SecondaryButtonTextProperty = Register(nameof(SecondaryButtonText), string.Empty);
    public static readonly DependencyProperty CloseButtonTextProperty = Register(nameof(CloseButtonText), "Close");
    public static readonly DependencyProperty DefaultButtonProperty = Register(nameof(DefaultButton), ContentDialogButton.Primary);
    public static readonly DependencyProperty PrimaryButtonAppearanceProperty = Register(nameof(PrimaryButtonAppearance), ControlAppearance.Primary);
    public static readonly DependencyProperty SecondaryButtonAppearanceProperty = Register(nameof(SecondaryButtonAppearance), ControlAppearance.Secondary);
    public static readonly DependencyProperty CloseButtonAppearanceProperty = Register(nameof(CloseButtonAppearance), ControlAppearance.Secondary);

    private readonly ContentPresenter? _host;
    private TaskCompletionSource<ContentDialogResult>? _closed;

    static ContentDialog()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
    }

    public ContentDialog(ContentPresenter? dialogHost)
    {
        _host = dialogHost;
    }

    public object? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
    public string SecondaryButtonText { get => (string)GetValue(SecondaryButtonTextProperty); set => SetValue(SecondaryButtonTextProperty, value); }
    public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }
    public ContentDialogButton DefaultButton { get => (ContentDialogButton)GetValue(DefaultButtonProperty); set => SetValue(DefaultButtonProperty, value); }
    public ControlAppearance PrimaryButtonAppearance { get => (ControlAppearance)GetValue(PrimaryButtonAppearanceProperty); set => SetValue(PrimaryButtonAppearanceProperty, value); }
    public ControlAppearance SecondaryButtonAppearance { get => (ControlAppearance)GetValue(SecondaryButtonAppearanceProperty); set => SetValue(SecondaryButtonAppearanceProperty, value); }
    public ControlAppearance CloseButtonAppearance { get => (ControlAppearance)GetValue(CloseButtonAppearanceProperty); set => SetValue(CloseButtonAppearanceProperty, value); }

    public Task<ContentDialogResult> ShowAsync(CancellationToken cancellationToken = default)
    {
        if (_host is null)
            throw new InvalidOperationException("The ContentDialog has no host ContentPresenter.");

        _closed = new TaskCompletionSource<ContentDialogResult>();
        // Cancelling the token hides the dialog and completes the task with None in this stub,
        // unlike WPF-UI, which completes the task as cancelled.
        cancellationToken.Register(() => Dispatcher.Invoke(() => Hide(ContentDialogResult.None)));
        _host.Content = this;
        return _closed.Task;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        SetUpButton("PART_PrimaryButton", PrimaryButtonText, ContentDialogButton.Primary);
        SetUpButton("PART_SecondaryButton", SecondaryButtonText, ContentDialogButton.Secondary);
        SetUpButton("PART_CloseButton", CloseButtonText, ContentDialogButton.Close);
    }

    private void SetUpButton(string partName, string text, ContentDialogButton button)
    {
        if (GetTemplateChild(partName) is not System.Windows.Controls.Button part) return;
        part.Content = text;
        part.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        part.IsDefault = DefaultButton == button;
        part.IsCancel = button == ContentDialogButton.Close;
        part.Click += (_, _) => OnButtonClick(button);
    }

    /// <summary>
    /// Closes the dialog with the pressed button's result; the close button gives None.
    /// </summary>
    protected virtual void OnButtonClick(ContentDialogButton button)
    {
        Hide(button switch
        {
            ContentDialogButton.Primary => ContentDialogResult.Primary,
            ContentDialogButton.Secondary => ContentDialogResult.Secondary,
            _ => ContentDialogResult.None
        });
    }

    private void Hide(ContentDialogResult result)
    {
        if (_host is not null && ReferenceEquals(_host.Content, this))
            _host.Content = null;
        _closed?.TrySetResult(result);
    }

    private static DependencyProperty Register<T>(string name, T defaultValue) =>
        DependencyProperty.Register(name, typeof(T), typeof(ContentDialog), new PropertyMetadata(defaultValue));
}
