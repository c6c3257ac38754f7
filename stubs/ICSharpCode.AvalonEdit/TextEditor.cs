// Stand-in for AvalonEdit's TextEditor (ICSharpCode.AvalonEdit): a plain multi-line text box that edits its TextDocument.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit;

/// <summary>Shows the document's text and writes edits back to it; the highlighting definition is held, not drawn.</summary>
public class TextEditor : TextBox
{
    public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(nameof(Document), typeof(TextDocument), typeof(TextEditor),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextEditor)d).OnDocumentChanged(e.OldValue as TextDocument, e.NewValue as TextDocument)));

    public static readonly DependencyProperty SyntaxHighlightingProperty =
        DependencyProperty.Register(nameof(SyntaxHighlighting), typeof(IHighlightingDefinition), typeof(TextEditor), new PropertyMetadata(null));

    /// <summary>
    /// Document stays null until set in this stub, whereas AvalonEdit's TextEditor makes an empty
    /// TextDocument of its own, so here typed text reaches no document before one is assigned.
    /// </summary>
    public TextEditor()
    {
        AcceptsReturn = true;
        AcceptsTab = true;
        FontFamily = new FontFamily("Consolas, Courier New");
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        TextChanged += (_, _) =>
        {
            if (Document is { } document) document.Text = Text;
        };
    }

    public TextDocument? Document { get => (TextDocument?)GetValue(DocumentProperty); set => SetValue(DocumentProperty, value); }

    public IHighlightingDefinition? SyntaxHighlighting { get => (IHighlightingDefinition?)GetValue(SyntaxHighlightingProperty); set => SetValue(SyntaxHighlightingProperty, value); }

    private void OnDocumentChanged(TextDocument? oldDocument, TextDocument? newDocument)
    {
        if (oldDocument is not null) oldDocument.TextChanged -= Document_TextChanged;
        if (newDocument is not null) newDocument.TextChanged += Document_TextChanged;
        Text = newDocument?.Text ?? string.Empty;
    }

    private void Document_TextChanged(object? sender, EventArgs e)
    {
        if (sender is TextDocument document && Text != document.Text) Dispatcher.Invoke(() => Text = document.Text);
    }
}
