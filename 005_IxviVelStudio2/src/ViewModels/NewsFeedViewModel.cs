/*
 * Holds state a news feed view can bind to: a flag for the missing-feed error and a list of feeds
 * that reports additions and removals.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Logging;
using BelsaBex.UserFiles;
using Microsoft.Extensions.Logging;

namespace IxviVelStudio2.ViewModels;

public partial class NewsFeedViewModel : ObservableObject
{
    /// <summary>
    /// The toolkit's source generator turns this field into a public ShowNoRssError property that
    /// raises PropertyChanged when its value changes.
    /// </summary>
    [ObservableProperty]
    private bool _showNoRssError;
    
    public ObservableCollection<RssFeed> RssFeedList { get; } = [];
    

    public NewsFeedViewModel()
    {
    }

    private static readonly ILogger Log = LogFactoryManager.CreateLogger<NewsFeedViewModel>();
}
