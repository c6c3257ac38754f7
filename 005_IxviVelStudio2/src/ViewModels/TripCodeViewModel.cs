/*
 * Keeps a searchable list of trips for a connected drive and tracks which trip is current and
 * which is selected. The constructor fills the list, shows the drive's current trip, and
 * subscribes to the drive's trip and online-mode events. TidyUp unsubscribes from them. Editing
 * SearchField rebuilds the list on the dispatcher from the drive's trips and then from each
 * connected option's trips. ResetTrip asks the drive to reset. Close runs TidyUp before handing
 * the view to the closer, so the handlers are gone once the tab is closed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Project;
using IxviVelStudio2.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxviVelStudio2.ViewModels;

public partial class TripCodeViewModel : ObservableObject, ITabItem
{
    private static readonly ILogger Log = BelsaBex.Logging.LogFactoryManager.CreateLogger("TripCodeViewModel");

    private readonly IDispatcherService _dispatcherService;

    private readonly IDrive _drive;

    private readonly IViewCloser _viewCloser;

    public string FilePath { get; set; }

    [ObservableProperty]
    private string _searchField = string.Empty;

    public ObservableCollection<Trip> TripView { get; } = [];

    [ObservableProperty]
    private Trip _currentTripInfo;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOnline))]
    private OnlineMode _onlineMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanShowSelectedTrip))]
    private Trip _selectedTrip;

    public string Id { get; set; } = string.Empty;

    public TripCodeViewModel()
    {
            
    }

    public TripCodeViewModel(IDrive drive, IDispatcherService dispatcherService, IViewCloser viewCloser)
    {
        _drive = drive;
        _dispatcherService = dispatcherService;
        _viewCloser = viewCloser;

        // The list is loaded first. Then the drive's current trip is both shown and selected.
        UpdateTripList();
        SetCurrentTrip(_drive.CurrentTrip);

        // The handlers are attached after the initial load and detached in TidyUp.
        _drive.TripChanged += Drive_TripChanged;

        OnlineMode = _drive.OnlineMode;
        _drive.OnlineModeChanged += Drive_OnlineModeChanged;
    }

    private void Drive_TripChanged(object sender, EventArgs e)
    {
        SetCurrentTrip(_drive?.CurrentTrip);
    }

    public bool CanShowSelectedTrip => SelectedTrip is not null;

    public bool IsOnline => OnlineMode == OnlineMode.Online;

    public string GetTabTitle() => this.CreateTabTitle();
    public string Description { get; set; } = null;
    public string Title => GetTabTitle();

    public string ToolTip => "";

    public bool IsDirty { get; } = false;

    public Task<SaveResult> SaveWorkAsync()
    {
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        _drive.TripChanged -= Drive_TripChanged;
        _drive.OnlineModeChanged -= Drive_OnlineModeChanged;
    }

    private ICommand _closeCommand;
    /// <summary>
    /// The command is built on first use and cached, so bindings always get the same instance.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

    /// <summary>
    /// Runs through the dispatcher because TripView is bound to the UI. If there is no dispatcher
    /// service, nothing is rebuilt.
    /// </summary>
    private void UpdateTripList()
    {
        _dispatcherService?.Invoke(() =>
        {
            TripView.Clear();
            if (_drive is not null)
            {
                GetDriveTrips();
                GetOptionTrips();
            }

            // A single match is selected automatically. With zero or several matches, the
            // selection is cleared.
            SelectedTrip = TripView.Count == 1 ? TripView.FirstOrDefault() : null;
        });
    }

    private void GetDriveTrips()
    {
        // The drive's own trips come first, ordered by Code. Options' trips are appended after
        // them, so the whole list is not sorted as one.
        var trips = _drive.Trips.OrderBy(t => t.Code);
        foreach (var trip in trips)
        {
            if (string.IsNullOrEmpty(SearchField) || Filter(trip))
            {
                TripView.Add(trip);
            }
        }
    }

    private void GetOptionTrips()
    {
        foreach (var option in _drive.ConnectedOptions)
        {
            // Each option's trips are sorted only among themselves.
            var trips = option.Trips.OrderBy(t => t.Code);
            foreach (var trip in trips)
            {
                if (string.IsNullOrEmpty(SearchField) || Filter(trip))
                {
                    TripView.Add(trip);
                }
            }
        }
    }

    private bool Filter(Trip trip)
    {
        return SearchForString(trip.Display, SearchField);
    }

    private bool SearchForString(string trip, string searchTerms)
    {
        // A blank display text or blank search never matches. A search of only spaces is not
        // empty, so the list comes out empty.
        if (string.IsNullOrWhiteSpace(trip) || string.IsNullOrWhiteSpace(searchTerms))
        {
            return false;
        }

        // Both sides are lowercased, so "AB" matches a trip displayed as "ab1".
        Alter8SegmentStringForSearch(ref trip);
        Alter8SegmentStringForSearch(ref searchTerms);

        return trip?.Contains(searchTerms) ?? false;
    }

    private void Alter8SegmentStringForSearch(ref string s)
    {
        s = s?.ToLower();
    }

    private void Drive_OnlineModeChanged(object sender, OnlineModeChangedEventArgs args)
    {
        OnlineMode = args.Status;
    }

    partial void OnSearchFieldChanged(string value)
    {
        UpdateTripList();
    }

    private void SetCurrentTrip(Trip trip)
    {
        CurrentTripInfo = trip;
        SelectedTrip = trip;
    }

    [RelayCommand]
    private void ShowCurrentTrip()
    {
        SelectedTrip = CurrentTripInfo;
    }

    [RelayCommand]
    private async Task ResetTrip()
    {
        try
        {
            await _drive?.DriveControl?.ResetDriveAsync();
        }
        catch (DriveOfflineException)
        {
                
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to reset trip");
        }
    }

    private async Task Close()
    {
        if (IsDirty)
        {
            var result = await SaveWorkAsync();
            // Aborted or Cancelled leaves the tab open with its handlers still attached.
            if (result is SaveResult.Aborted or SaveResult.Cancelled)
            {
                return;
            }
        }

        TidyUp();
        _viewCloser?.Close(this);
    }
}
