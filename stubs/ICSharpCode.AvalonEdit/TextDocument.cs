// Stand-in for AvalonEdit's TextDocument (ICSharpCode.AvalonEdit.Document): the edited text and the file it came from.
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document;

public class TextDocument(string initialText) : INotifyPropertyChanged
{
    private string _text = initialText;
    private string? _fileName;

    public TextDocument() : this(string.Empty)
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler? TextChanged;

    public string Text
    {
        get => _text;
        // Null is stored here, where AvalonEdit's TextDocument throws ArgumentNullException.
        set
        {
            if (_text == value) return;
            _text = value;
            TextChanged?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }
    }

    public string? FileName
    {
        get => _fileName;
        set
        {
            _fileName = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
        }
    }
}
