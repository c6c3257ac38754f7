// Stand-in for MdXaml's MarkdownScrollViewer (MdXaml): shows its Markdown text as a flow document made by the served Markdig.Wpf.
using System.Windows;
using System.Windows.Controls;

namespace MdXaml;

public class MarkdownScrollViewer : FlowDocumentScrollViewer
{
    public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(nameof(Markdown), typeof(string), typeof(MarkdownScrollViewer),
        new PropertyMetadata(null, (d, e) => ((MarkdownScrollViewer)d).Document = Markdig.Wpf.Markdown.ToFlowDocument((string?)e.NewValue ?? string.Empty)));

    public string? Markdown { get => (string?)GetValue(MarkdownProperty); set => SetValue(MarkdownProperty, value); }
}
