/*
 * Provides a drop-down picker for choosing either a scope channel or a drive parameter, depending
 * on SelectorMode. Setting Drive or ScopeChannels rebuilds AvailableFilters, and choosing a filter
 * through SelectedGroup fills Parameters. Choosing an entry through SelectedValue, or through
 * SelectedBit for binary parameters, writes SelectedScopeChannel or the caption, then closes the
 * popup and clears the search. Typing a SearchTerm puts a Search filter at the top and fills
 * Parameters from either the drive's parameters or the channel texts, keeping a copy in
 * _lastSearch. A short timer that starts when the popup closes swallows the next toggle click.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.UserControls;

/// <summary>
///     Interaction logic for DriveValueSelector.xaml
/// </summary>
public partial class DriveValueSelector
{
    #region Constructor

    /// <summary>
    /// Shared "off" entry. It is the default SelectedScopeChannel and the value the disable button
    /// writes, and one static instance serves every selector.
    /// </summary>
    private static readonly IScopeChannel _disabledChannel = new ScopeParameter(AppStrings.ScopeChannelOff);

    /// <summary>
    /// Copy of the latest search results, kept apart from Parameters so that reselecting the Search
    /// filter can restore them after another filter replaced the list.
    /// </summary>
    private readonly ObservableCollection<ValueWrapper> _lastSearch = [];
    /// <summary>
    /// One-shot window that starts when the popup closes and stops itself after one interval; while
    /// it runs, ToggleButton_Click refuses to open the popup.
    /// </summary>
    private readonly Timer _toggleDebounce = new();

    public DriveValueSelector()
    {
        // The interval is read as an int from the "BindingDelay" application resource.
        _toggleDebounce.Interval = Application.Current.GetResource<int>("BindingDelay");
        // The handler only stops the timer, so Enabled stays true for exactly one interval after
        // each Start.
        _toggleDebounce.Elapsed += ToggleDebounce_Elapsed;

        // CaptionText, DisableButton and the other named elements exist only after this call, so
        // every UI access must follow it.
        InitializeComponent();

        if (SelectorMode == SelectorMode.Scope)
            CaptionText.Text = AppStrings.ScopeChannelOff;

        _searcher = AppHost.Instance.GetRequiredService<IParameterSearch>();
        // The control starts in parameter mode: isShowingParameters stays true until a legacy
        // drive switches to channel lists through HideParameters.
        ShowParameters();
    }

    #endregion

    #region Public Properties

    public static readonly DependencyProperty ColourProperty =
        DependencyProperty.Register("Colour", typeof(Brush), typeof(DriveValueSelector));

    /// <summary>
    /// Drive and ScopeChannels share one change callback, so changing either one rebuilds the
    /// filter list.
    /// </summary>
    public static readonly DependencyProperty DriveProperty =
        DependencyProperty.Register("Drive", typeof(IDrive), typeof(DriveValueSelector),
            new PropertyMetadata(null, DrivePropertyChangedCallback));

    public static readonly DependencyProperty ScopeChannelsProperty =
        DependencyProperty.Register("ScopeChannels", typeof(ObservableCollection<IScopeChannel>),
            typeof(DriveValueSelector),
            new PropertyMetadata(null, DrivePropertyChangedCallback));

    /// <summary>
    /// Binds two-way by default, so a binding on the host receives the channels picked here.
    /// </summary>
    public static readonly DependencyProperty SelectedScopeChannelProperty =
        DependencyProperty.Register("SelectedScopeChannel", typeof(IScopeChannel), typeof(DriveValueSelector),
            new FrameworkPropertyMetadata(_disabledChannel, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                SelectedScopeChannelPropertyChangedCallback));

    public static readonly DependencyProperty IsDropDownOpenProperty =
        DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DriveValueSelector));

    #endregion

    #region Dependency Properties

    public static readonly DependencyProperty SelectedGroupProperty =
        DependencyProperty.Register("SelectedGroup", typeof(FilterItem), typeof(DriveValueSelector),
            new PropertyMetadata(SelectedGroupPropertyChangedCallback));

    public static readonly DependencyProperty SelectedValueProperty =
        DependencyProperty.Register("SelectedValue", typeof(ValueWrapper), typeof(DriveValueSelector),
            new PropertyMetadata(SelectedParameterPropertyChangedCallback));

    #endregion

    #region Fields

    private readonly IParameterSearch _searcher;
    /// <summary>
    /// The single Search filter entry. SearchTermChanged inserts it at index 0 when a term is typed
    /// and removes it when the term is cleared.
    /// </summary>
    private readonly FilterItem _searchItem = new() { Name = AppStrings.SearchResults, Type = FilterType.Search };
    private string _searchTerm;
    private IBitValue _selectedBit;
    private SelectorMode _selectorMode;
    /// <summary>
    /// Chooses the search source: true searches the drive's parameter list, false filters
    /// ScopeChannels by their text.
    /// </summary>
    private bool isShowingParameters;

    #endregion

    #region Public Properties

    public ObservableCollection<FilterItem> AvailableFilters { get; set; } = [];
    public ObservableCollection<ValueWrapper> Parameters { get; set; } = [];
    public ObservableCollection<IBitValue> Bits { get; set; } = [];

    /// <summary>
    /// This is a plain CLR property, not a dependency property. It touches DisableButton, so it
    /// must be set after InitializeComponent. Changing it rebuilds nothing until Drive or
    /// ScopeChannels changes again.
    /// </summary>
    public SelectorMode SelectorMode
    {
        get => _selectorMode;
        set
        {
            _selectorMode = value;
            DisableButton.Visibility = value == SelectorMode.Scope ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public Brush Colour
    {
        get => (Brush)GetValue(ColourProperty);
        set => SetValue(ColourProperty, value);
    }

    public ObservableCollection<IScopeChannel> ScopeChannels
    {
        get => (ObservableCollection<IScopeChannel>)GetValue(ScopeChannelsProperty);
        set => SetValue(ScopeChannelsProperty, value);
    }

    public FilterItem SelectedGroup
    {
        get => (FilterItem)GetValue(SelectedGroupProperty);
        set => SetValue(SelectedGroupProperty, value);
    }

    public ValueWrapper SelectedValue
    {
        get => (ValueWrapper)GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }

    public IBitValue SelectedBit
    {
        get => _selectedBit;
        set
        {
            _selectedBit = value;
            // Used after a BinaryParameter was chosen. The channel must match both the backing
            // parameter's ObjectId and the bit number; if none matches, SelectedScopeChannel
            // becomes null and the caption is cleared. A null bit is stored but leaves the popup
            // open.
            if (value != null)
            {
                var channel =
                    ScopeChannels?.FirstOrDefault(c =>
                        c.Id == value?.BackingParameter.ObjectId && c.Bit == value?.Allocation.Bit);

                SelectedScopeChannel = channel;

                CloseAndTidyUp();
            }
        }
    }

    public IDrive Drive
    {
        get => GetValue(DriveProperty) as IDrive;
        set => SetValue(DriveProperty, value);
    }

    public IScopeChannel SelectedScopeChannel
    {
        get => GetValue(SelectedScopeChannelProperty) as IScopeChannel;
        set => SetValue(SelectedScopeChannelProperty, value);
    }

    public bool IsDropDownOpen
    {
        get => (bool)GetValue(IsDropDownOpenProperty);
        set => SetValue(IsDropDownOpenProperty, value);
    }

    public string SearchTerm
    {
        get => _searchTerm;
        set
        {
            _searchTerm = value;
            SearchTermChanged();
        }
    }

    #endregion

    #region Private Methods

    private static void SelectedScopeChannelPropertyChangedCallback(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // The caption follows the channel only in Scope mode; in Parameter mode
        // SelectedParameterChanged sets it from the parameter description.
        if (d is DriveValueSelector ctl && ctl.SelectorMode == SelectorMode.Scope)
            ctl.CaptionText.Text = ctl.SelectedScopeChannel?.Name;
    }

    private static void SelectedParameterPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DriveValueSelector ctl) ctl.SelectedParameterChanged();
    }

    private static void SelectedGroupPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DriveValueSelector ctl) ctl.SelectedGroupChanged();
    }

    private void SelectedGroupChanged()
    {
        // A null group, as set by PopulateChannelSelection, leaves Parameters untouched.
        if (SelectedGroup == null)
            return;

        switch (SelectedGroup.Type)
        {
            case FilterType.Group:
                PopulateGroup();
                break;
            case FilterType.Search:
                PopulateSearch();
                break;
            case FilterType.Favourites:
                PopulateFavourites();
                break;
            // A DifferenceFromDefault filter leaves the current Parameters list as it is.
            case FilterType.DifferenceFromDefault:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Every filter change hides the bit-list label; SelectedParameterChanged shows it again
        // only for a binary parameter.
        BinaryLabel.Visibility = Visibility.Collapsed;
    }

    private void PopulateGroup()
    {
        if (SelectedGroup?.Group != null)
        {
            Parameters.Clear();
            switch (SelectorMode)
            {
                case SelectorMode.Scope:
                    // Scope mode lists only parameters with SubIndex 0 whose ObjectId equals some
                    // channel's Id. A parameter with SubIndex 1 is dropped even when its Id
                    // matches.
                    foreach (var param in new ObservableCollection<IParameter>(
                                 SelectedGroup.Group.Parameters.Where(p =>
                                     ScopeChannels.Any(c => p.SubIndex == 0 && c.Id == p.ObjectId))))
                        Parameters.Add(new ValueWrapper(param));

                    break;
                case SelectorMode.Parameter:
                    foreach (var param in new ObservableCollection<IParameter>(SelectedGroup.Group.Parameters))
                        Parameters.Add(new ValueWrapper(param));

                    break;
            }
        }
        else
        {
            // Filters without a Group carry their entries as a channel list in Item: the legacy
            // I/O, Power and Display lists and the VD parameters filter.
            if (SelectedGroup?.Item is IEnumerable<IScopeChannel> channels)
            {
                Parameters.Clear();
                foreach (var channel in channels)
                    Parameters.Add(new ValueWrapper(channel));
            }
        }
    }

    private void PopulateSearch()
    {
        // With no stored results the current list stays as it is. Otherwise the list is replaced
        // by the same wrapper instances held in _lastSearch.
        if (_lastSearch.Count <= 0)
            return;

        Parameters.Clear();
        foreach (var param in _lastSearch)
            Parameters.Add(param);
    }

    private void PopulateFavourites()
    {
        // Favourites are the visible user favourites, and Scope mode also requires SubIndex 0, as
        // PopulateGroup does. The query is lazy, so it is enumerated only after Parameters.Clear.
        var paramList = Drive.ParameterManager.Parameters.Where(p =>
        {
            var match = p != null && p.IsUserFavorite && p.IsVisible;
            return SelectorMode switch
            {
                SelectorMode.Scope => match && p.SubIndex == 0,
                SelectorMode.Parameter => match,
                _ => false
            };
        });
        Parameters.Clear();
        foreach (var param in paramList)
            Parameters.Add(new ValueWrapper(param));
    }

    private void SelectedParameterChanged()
    {
        switch (SelectorMode)
        {
            // Scope mode resolves the choice in this order. A BinaryParameter fills Bits and
            // leaves the popup open until SelectedBit is set. Any other parameter is matched to a
            // channel by ObjectId alone. A wrapped channel is used directly.
            case SelectorMode.Scope:
                // Bits is cleared first so that bits from an earlier binary parameter never stay
                // listed.
                Bits.Clear();
                if (SelectedValue?.Parameter is BinaryParameter parameter)
                {
                    BinaryLabel.Visibility = Visibility.Visible;
                    foreach (var bit in parameter.Bits)
                        Bits.Add(bit);
                }
                else if (SelectedValue?.Parameter != null)
                {
                    // If no channel has this ObjectId, SelectedScopeChannel is set to null.
                    var channel = ScopeChannels?.FirstOrDefault(c => c.Id == SelectedValue?.Parameter.ObjectId);

                    SelectedScopeChannel = channel;

                    CloseAndTidyUp();
                }
                else if (SelectedValue?.Channel != null)
                {
                    SelectedScopeChannel = SelectedValue.Channel;

                    CloseAndTidyUp();
                }

                break;
            case SelectorMode.Parameter:
                // A null SelectedValue, as set by PopulateChannelSelection, does nothing in this
                // mode.
                if (SelectedValue != null)
                {
                    CaptionText.Text = SelectedValue?.Parameter?.Description;
                    CloseAndTidyUp();
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void SearchTermChanged()
    {
        // Clearing the term, including through CloseAndTidyUp, removes the Search filter and its
        // results. If Search was showing, the first remaining filter is selected; with no filters
        // left, First throws InvalidOperationException.
        if (string.IsNullOrWhiteSpace(_searchTerm))
        {
            AvailableFilters.Remove(_searchItem);
            _lastSearch.Clear();
            if (SelectedGroup == _searchItem)
            {
                Parameters.Clear();
                SelectedGroup = AvailableFilters.First();
            }
        }
        else
        {
            if (!AvailableFilters.Contains(_searchItem)) AvailableFilters.Insert(0, _searchItem);
            // Selecting the Search filter first runs PopulateSearch with the previous results. The
            // two Clear calls then discard them, so the list is rebuilt for the new term.
            SelectedGroup = _searchItem;
            Parameters.Clear();
            _lastSearch.Clear();
            if (isShowingParameters)
            {
                foreach (var param in Drive.ParameterManager.Parameters)
                    if (param.IsVisible && (SelectorMode == SelectorMode.Parameter || param.SubIndex == 0))
                    {
                        // The term is split on '+', then each part is lowered and trimmed, so
                        // "Speed + Max" becomes "speed" and "max". The split is redone for each
                        // parameter.
                        var terms = _searchTerm.Split('+');
                        for (var i = 0; i < terms.Length; i++) terms[i] = terms[i].ToLower().Trim();

                        // The IParameterSearch service decides what counts as a match.
                        if (_searcher.ShowThisParameter(param, terms, true))
                        {
                            Parameters.Add(new ValueWrapper(param));
                            // Parameters and _lastSearch get separate wrapper instances for the
                            // same parameter.
                            _lastSearch.Add(new ValueWrapper(param));
                        }
                    }

                // In Scope mode the RomanScopeChannel entries are also searched, by text, when
                // ShowVdParameters allows them.
                if (SelectorMode == SelectorMode.Scope && ShowVdParameters())
                {
                    var romanParams = ScopeChannels?.Where(c => c is RomanScopeChannel);
                    if (romanParams != null)
                        FilterAndAddScopeChannels(romanParams);
                }
            }
            else if (ScopeChannels != null)
            {
                // On the legacy path every channel is matched by its text, without
                // IParameterSearch.
                FilterAndAddScopeChannels(ScopeChannels);
            }
        }
    }

    private void ToggleDebounce_Elapsed(object sender, ElapsedEventArgs e)
    {
        // With no SynchronizingObject set, this runs on a thread-pool thread; it touches only the
        // timer and never the UI.
        _toggleDebounce.Stop();
    }

    private void CloseAndTidyUp()
    {
        BinaryLabel.Visibility = Visibility.Collapsed;
        Popup.IsOpen = false;
        // Clearing SearchTerm here also runs SearchTermChanged, which removes the Search filter
        // and may switch SelectedGroup.
        SearchTerm = string.Empty;
    }

    private void FilterAndAddScopeChannels(IEnumerable<IScopeChannel> channels)
    {
        if (string.IsNullOrWhiteSpace(SearchTerm))
            return;

        foreach (var channel in channels)
        {
            var text = channel.ToString();
            // The whole untrimmed SearchTerm is matched as one substring, ignoring case under the
            // current culture. For example, "volt" matches a channel whose text is "Bus Voltage",
            // and '+' is not treated as a separator. Channels with null or empty text are skipped.
            if (string.IsNullOrEmpty(text) || !text.Contains(SearchTerm, StringComparison.CurrentCultureIgnoreCase))
                continue;

            Parameters.Add(new ValueWrapper(channel));
            _lastSearch.Add(new ValueWrapper(channel));
        }
    }

    private static void DrivePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DriveValueSelector ctl)
        {
            // Only a Drive change detaches the handler from the old drive's parameter manager;
            // UpdateChannelSelector then attaches it to the new drive.
            if (e.Property == DriveProperty && e.OldValue is IDrive oldDrive && oldDrive.ParameterManager != null)
                oldDrive.ParameterManager.VisibilityParameterValueChanged -=
                    ctl.ParameterManager_VisibilityParameterValueChanged;
            ctl.UpdateChannelSelector();
        }
    }

    private void UpdateChannelSelector()
    {
        switch (SelectorMode)
        {
            case SelectorMode.Scope:
            {
                if (ScopeChannels == null)
                    return;
                // The legacy case is tested first, so a drive matching both patterns takes the
                // channel path. Any other drive type leaves the filters unchanged.
                switch (Drive)
                {
                    case OptiDriveLegacy:
                        PopulateChannelSelection();
                        break;
                    case OptiDrive optiDrive:
                        // Removing the handler before adding it keeps exactly one subscription,
                        // however often this runs.
                        optiDrive.ParameterManager.VisibilityParameterValueChanged -=
                            ParameterManager_VisibilityParameterValueChanged;
                        optiDrive.ParameterManager.VisibilityParameterValueChanged +=
                            ParameterManager_VisibilityParameterValueChanged;
                        PopulateParameterSelection();
                        break;
                }
            }
                break;
            case SelectorMode.Parameter:
                // Parameter mode needs a Drive with a ParameterManager and does not wait for
                // ScopeChannels.
                Drive.ParameterManager.VisibilityParameterValueChanged -=
                    ParameterManager_VisibilityParameterValueChanged;
                Drive.ParameterManager.VisibilityParameterValueChanged +=
                    ParameterManager_VisibilityParameterValueChanged;
                PopulateParameterSelection();
                break;
        }
    }

    /// <summary>
    /// Legacy drives list raw channels. Each ScopeChannel is sorted into I/O, Power or Display by
    /// its ValueSource, items of any other type are skipped, and an empty list gets no filter.
    /// </summary>
    private void PopulateChannelSelection()
    {
        AvailableFilters.Clear();
        Parameters.Clear();
        // Both selection callbacks return without choosing anything when given null, so the stale
        // selections are dropped quietly.
        SelectedGroup = null;
        SelectedValue = null;

        var input = new List<IScopeChannel>();
        var current = new List<IScopeChannel>();
        var display = new List<IScopeChannel>();

        foreach (var channel in ScopeChannels.OfType<ScopeChannel>())
            switch (channel.ValueSource)
            {
                case ScopeValueSource.Memory:
                    input.Add(channel);
                    break;
                case ScopeValueSource.Calibration:
                    current.Add(channel);
                    break;
                case ScopeValueSource.Display:
                    display.Add(channel);
                    break;
                default:
                    // An unknown ValueSource throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }

        AvailableFilters.Clear();

        if (input.Count > 0)
        {
            FilterItem filter1 = new()
                { Name = AppStrings.Io, Item = input, Type = FilterType.Group };
            AvailableFilters.Add(filter1);
        }

        if (current.Count > 0)
        {
            FilterItem filter2 = new()
                { Name = AppStrings.Power, Item = current, Type = FilterType.Group };
            AvailableFilters.Add(filter2);
        }

        if (display.Count > 0)
        {
            FilterItem filter3 = new()
                { Name = AppStrings.Display, Item = display, Type = FilterType.Group };
            AvailableFilters.Add(filter3);
        }

        // At least one ScopeChannel is needed; with none, AvailableFilters is empty and First
        // throws InvalidOperationException. Selecting the filter fills Parameters through the
        // SelectedGroup callback.
        SelectedGroup = AvailableFilters.First();

        // Switches searching to channel-text matching and hides the bit list.
        HideParameters();
    }

    private void PopulateParameterSelection()
    {
        List<IParameterGroup> groups;
        switch (SelectorMode)
        {
            case SelectorMode.Scope:
                // In Scope mode the groups are the owner groups of the channels' backing
                // parameters. GroupBy yields each group once, and a null owner becomes a null key
                // that OfType drops below.
                groups = ScopeChannels?.Where(c => c is ScopeParameter)
                    .GroupBy(c => ((ScopeParameter)c)?.BackingParameter?.OwnerGroup)
                    .Select(g => g.Key)
                    .ToList();
                break;
            case SelectorMode.Parameter:
                groups = Drive.ParameterManager.GetAllParameterGroups().ToList();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        AvailableFilters.Clear();
        // Favourites always comes first, so First below cannot fail and each rebuild shows the
        // favourites list.
        AvailableFilters.Add(new FilterItem
            { Name = AppStrings.Favourites, Type = FilterType.Favourites });
        if (groups != null)
            foreach (var @group in groups.OfType<IParameterGroup>())
                if (@group.IsVisible)
                    AvailableFilters.Add(new FilterItem
                    {
                        Name = @group.Description,
                        Group = @group,
                        Type = FilterType.Group
                    });

        if (SelectorMode == SelectorMode.Scope && ShowVdParameters())
        {
            // The VD filter carries its RomanScopeChannel entries in Item, which PopulateGroup
            // reads in its channel branch.
            var romanParameters = ScopeChannels?.Where(c => c is RomanScopeChannel);
            AvailableFilters.Add(new FilterItem
            {
                Name = AppStrings.VDParameters,
                Item = romanParameters,
                Type = FilterType.Group
            });
        }

        SelectedGroup = AvailableFilters.First();

        ShowParameters();
    }

    private bool ShowVdParameters()
    {
        // Returns true only when both the "Visibility" and "AccessLevel3" parameters exist and
        // Visibility's raw int equals AccessLevel3's or equals 8687. A missing drive or parameter
        // gives false.
        var visibilityParameter = Drive?.ParameterManager?.GetParameter("Visibility");
        if (visibilityParameter == null)
            return false;

        var accessLevel3Parameter = Drive?.ParameterManager?.GetParameter("AccessLevel3");

        if (accessLevel3Parameter == null)
            return false;

        return visibilityParameter.ValueRaw.AsInt == accessLevel3Parameter.ValueRaw.AsInt ||
               visibilityParameter.ValueRaw.AsInt == 8687;
    }

    private void ParameterManager_VisibilityParameterValueChanged(object sender, EventArgs e)
    {
        // Invoke runs the rebuild on the control's UI thread and blocks the caller until it
        // finishes, because the collections and SelectedGroup belong to that thread.
        Dispatcher?.Invoke(PopulateParameterSelection);
    }

    private void ShowParameters()
    {
        BinaryLabel.Visibility = Visibility.Collapsed;
        // The bit list applies only to scope channels, so Parameter mode keeps it collapsed.
        BinaryList.Visibility = SelectorMode == SelectorMode.Scope ? Visibility.Visible : Visibility.Collapsed;
        isShowingParameters = true;
    }

    private void HideParameters()
    {
        BinaryLabel.Visibility = Visibility.Collapsed;
        BinaryList.Visibility = Visibility.Collapsed;
        isShowingParameters = false;
    }

    private void DisableButton_Click(object sender, RoutedEventArgs e)
    {
        // Writes the shared off channel; in Scope mode its callback sets the caption to that
        // channel's name.
        SelectedScopeChannel = _disabledChannel;

        CloseAndTidyUp();
    }

    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Within one interval after the popup closed, the click is swallowed and the button is
        // forced back to unchecked, so the same click cannot reopen the popup at once.
        if (_toggleDebounce.Enabled)
        {
            ToggleButton.IsChecked = false;
            return;
        }

        _toggleDebounce.Stop();

        Popup.IsOpen = ToggleButton.IsChecked == true;
    }

    private void Popup_Closed(object sender, EventArgs e)
    {
        // Keeps the button in step however the popup closed, then opens the debounce window.
        ToggleButton.IsChecked = false;

        _toggleDebounce.Start();
    }

    #endregion
}
