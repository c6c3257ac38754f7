/*
 * A dockable news-feed panel placed left by default. It opens a clicked feed item's Id in the
 * shell's default handler, but only when the Id parses as an absolute http or https URI. After
 * each button release over the list, valid or not, the list's selection is cleared.
 */
using System.Diagnostics;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Views;

public partial class NewsFeed : UserControl, ITool
{
    /// <summary>
    /// Settable identifier, empty until assigned.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    private RelayCommand? _closeCommand;
    public NewsFeed()
    {
        InitializeComponent();
    }
    #region ITool interface

    public string Title => "News feed";
    public Task<SaveResult> SaveWorkAsync()
    {
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        // No-op in the framework now
    }
    
    /// <summary>
    /// Built on first read and then reused.
    /// </summary>
    public System.Windows.Input.ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(Close));

    /// <summary>
    /// TidyUp runs before the layout manager removes the panel, so any later clean-up added there
    /// takes effect before closing.
    /// </summary>
    private void Close()
    {
        TidyUp();
        AppHost.Instance.GetRequiredService<IDockLayoutManager>().Close(this);
    }

    public ToolLocation DefaultLocation => ToolLocation.Left;
    public OnlineMode OnlineMode => Device.DefaultOnlineMode;

    public bool IsOnline => false;

    #endregion

    private void ListView_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Null when the sender is not a ListView or the selected item is not an RssFeed.
        var feedItem = (sender as ListView)?.SelectedItem as RssFeed;
        if (feedItem is not null
            && Uri.TryCreate(feedItem.Id, UriKind.Absolute, out var link)
            && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
        {
            // UseShellExecute is needed because a URL is not an executable; the shell passes it to
            // the registered handler.
            Process.Start(new ProcessStartInfo(link.AbsoluteUri)
            {
                UseShellExecute = true
            });
        }
        (sender as ListView).SelectedItem = null;
    }
}
