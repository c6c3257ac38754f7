using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BelsaBex.Ots.Devices;
using CommunityToolkit.Mvvm.Input;

namespace IxviVelStudio2.ViewModels;

public class RssFeed
{
    public string Title { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
}

public partial class NetworkOverviewViewModel : ObservableObject, ITabItem
{
    private readonly IMessageService _messageService;
    private readonly IDriveProject _project;
    private readonly IServiceProvider _services;
    private readonly IViewCloser _viewCloser;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkOverviewViewModel"/>.
    /// </summary>
    /// <param name="services">Services.</param>
    /// <param name="project">Drive project.</param>
    public NetworkOverviewViewModel(IServiceProvider services, IDriveProject project)
    {
        _services = services;
        _project = project;

        _messageService = services.GetRequiredService<IMessageService>();
        _viewCloser = services.GetRequiredService<IViewCloser>();

        // The current mode is applied once by hand because the subscription below only reports
        // later changes.
        ProjectOnlineModeChanged(this, new OnlineModeChangedEventArgs(project.OnlineMode));
        _project.DriveAdded += Project_DriveAdded;
        _project.DriveRemoved += Project_DriveRemoved;
        _project.ProjectOnlineModeChanged += ProjectOnlineModeChanged;
    }

    public string Title => this.GetTabTitle();

    #region ITabItem Members

    /// <summary>
    /// Gets a value indicating whether there is unsaved data in the document.
    /// </summary>
    public bool IsDirty { get; }

    public Task<SaveResult> SaveWorkAsync()
    {
        // Nothing to save in this document
        return Task.FromResult(SaveResult.NothingToSave);
    }

    #endregion ITabItem Members

    /// <summary>
    /// Release resources.
    /// </summary>
    public void TidyUp()
    {
        // Only the drive events are removed here; the online mode handler stays subscribed, so the
        // project keeps a reference to this view model.
        _project.DriveAdded -= Project_DriveAdded;
        _project.DriveRemoved -= Project_DriveRemoved;
    }

    #region Window Close
    private ICommand? _closeCommand;

    /// <summary>
    /// Gets command for Closing.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new AsyncRelayCommand(Close));

    /// <summary>
    /// Gets a value indicating whether is online.
    /// </summary>
    public bool IsOnline => OnlineMode == OnlineMode.Online;

    /// <summary>
    /// IsOnline is computed from this field, but no change notification is raised for IsOnline
    /// itself when the mode changes.
    /// </summary>
    [ObservableProperty] 
    private OnlineMode _onlineMode;

    #endregion WindowClose

    /// <summary>
    /// Gets description.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets uniquie Id of this instance.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Gets the file path.
    /// </summary>
    public string FilePath { get; } = string.Empty;

    /// <summary>
    /// Gets tool tip string.
    /// </summary>
    public string ToolTip { get; init; } = string.Empty;

    /// <summary>
    /// Gets the title of received tab or document window.
    /// </summary>
    /// <returns>Title.</returns>
    public string GetTabTitle()
    {
        return this.CreateTabTitle();
    }

    private void ProjectOnlineModeChanged(object sender, OnlineModeChangedEventArgs args)
    {
        OnlineMode = args.Status;
    }

    private void Project_DriveRemoved(object sender, DriveRemovedEventArgs e)
    {
    }

    private void Project_DriveAdded(object sender, DriveAddedEventArgs e)
    {
    }

    private async Task Close()
    {
        // IsDirty has no setter and is never assigned, so it is always false and Close always
        // tidies up and closes the tab.
        if (IsDirty)
        {
            var result = await SaveWorkAsync();
            // A successful save returns early and leaves the tab open.
            if (result is SaveResult.Saved or SaveResult.NothingToSave)
            {
                return;
            }
        }

        TidyUp();

        _viewCloser.Close(this);
    }
}
