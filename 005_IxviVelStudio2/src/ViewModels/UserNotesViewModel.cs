/*
 * Holds a user's rich-text notes in a FlowDocument laid out with the A4Narrow print layout. The
 * notes move in and out as RTF byte arrays. OpenFromFile replaces the whole document content.
 * GetBytesForSaving serialises it back, so whoever owns those bytes is responsible for persisting
 * them. Closing runs TidyUp, which invokes the DecoupleDocument callback if one was set, then asks
 * the view closer to remove the tool.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Project;
using IxviVelStudio2.Services;
using IxviVelStudio2.Views;

namespace IxviVelStudio2.ViewModels;

public partial class UserNotesViewModel : ObservableObject, ITool
{
    private readonly IViewCloser _viewCloser;

    [ObservableProperty]
    private string _title;

    public ZoomHelper ZoomHelper { get; } = new();

    public string Id { get; set; } = string.Empty;
    public ToolLocation DefaultLocation { get; } = ToolLocation.Right;

    public OnlineMode OnlineMode { get; } = OnlineMode.Offline;

    [ObservableProperty]
    private FlowDocument _document = new()
    {
        PageWidth = PrintLayout.A4Narrow.Size.Width,
        ColumnWidth = PrintLayout.A4Narrow.ColumnWidth,
        PagePadding = PrintLayout.A4Narrow.Margin
    };

    public UserNotesViewModel(IViewCloser viewCloser, string title)
    {
        _viewCloser = viewCloser;
        Title = title;
    }

    /// <summary>
    /// Optional hook run on TidyUp. It is null-checked, so leaving it unset is allowed.
    /// </summary>
    public Action DecoupleDocument { get; set; }

    public bool OpenFromFile(byte[] data)
    {
        // Null and empty input both return false and leave the document unchanged.
        if (data is null)
        {
            return false;
        }

        if (data.Length == 0)
        {
            return false;
        }

        var range = new TextRange(Document.ContentStart, Document.ContentEnd);

        using MemoryStream dataStream = new(data);
        // Loading into a range spanning the whole document replaces its existing content.
        // Exceptions from malformed RTF are not caught here.
        range.Load(dataStream, DataFormats.Rtf);

        return true;
    }

    public byte[] GetBytesForSaving()
    {
        var range = new TextRange(Document.ContentStart, Document.ContentEnd);

        using MemoryStream dataStream = new();

        range.Save(dataStream, DataFormats.Rtf);
        // Returns the RTF bytes written for the full document range.
        return dataStream.ToArray();
    }

    public Task<SaveResult> SaveWorkAsync()
    {
        // no file on its own. 
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        DecoupleDocument?.Invoke();
    }

    private RelayCommand _closeCommand;
    public ICommand CloseCommand => _closeCommand ??= new RelayCommand(Close);

    public bool IsOnline { get; } = false;

    private void Close()
    {
        TidyUp();
        _viewCloser?.Close(this);
    }
}
