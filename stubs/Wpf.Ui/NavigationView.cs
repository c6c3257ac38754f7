// Stand-in for WPF-UI's NavigationView: a list of menu items beside a frame that shows pages resolved by type.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions;

namespace Wpf.Ui.Controls;

public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);

public interface INavigationView
{
    bool Navigate(Type pageType, object? dataContext = null);

    bool NavigateWithHierarchy(Type pageType, object? dataContext = null);

    bool GoBack();

    void SetServiceProvider(IServiceProvider serviceProvider);

    void SetPageProviderService(INavigationViewPageProvider pageProvider);
}

/// <summary>A menu entry that names the page it opens.</summary>
public class NavigationViewItem : ListBoxItem
{
    public NavigationViewItem(string name, SymbolRegular icon, Type targetPageType)
    {
        Content = name;
        Icon = new SymbolIcon { Symbol = icon };
        TargetPageType = targetPageType;
    }

    public object? Icon { get; set; }

    public Type? TargetPageType { get; set; }
}

/// <summary>
/// Pages come from the page provider, else the service provider, else are created. Each
/// navigation is kept so <see cref="GoBack"/> can return; the breadcrumb bar lists the titles of
/// the current hierarchy.
/// </summary>
[TemplatePart(Name = "PART_Frame", Type = typeof(Frame))]
[TemplatePart(Name = "PART_MenuItems", Type = typeof(ListBox))]
[TemplatePart(Name = "PART_BackButton", Type = typeof(System.Windows.Controls.Button))]
public class NavigationView : Control, INavigationView
{
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(object), typeof(NavigationView), new PropertyMetadata(null));

    public static readonly DependencyProperty IsPaneOpenProperty =
        DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool), typeof(NavigationView), new PropertyMetadata(true));

    public static readonly DependencyProperty IsBackButtonVisibleProperty =
        DependencyProperty.Register(nameof(IsBackButtonVisible), typeof(Visibility), typeof(NavigationView), new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty MenuItemsSourceProperty =
        DependencyProperty.Register(nameof(MenuItemsSource), typeof(IEnumerable), typeof(NavigationView), new PropertyMetadata(null));

    public static readonly DependencyProperty BreadcrumbBarProperty =
        DependencyProperty.Register(nameof(BreadcrumbBar), typeof(BreadcrumbBar), typeof(NavigationView), new PropertyMetadata(null));

    private readonly List<(Type Type, object? DataContext)> _history = [];
    private readonly List<string> _hierarchy = [];
    private IServiceProvider? _serviceProvider;
    private INavigationViewPageProvider? _pageProvider;
    private Frame? _frame;
    private object? _currentPage;

    static NavigationView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
    }

    /// <summary>
    /// The frame lets go of the page while the view is unloaded, so a page the container keeps can
    /// be shown by the next window that opens it.
    /// </summary>
    public NavigationView()
    {
        Loaded += (_, _) =>
        {
            if (_frame is not null) _frame.Content = _currentPage;
        };
        Unloaded += (_, _) =>
        {
            if (_frame is not null) _frame.Content = null;
        };
    }

    public event TypedEventHandler<NavigationView, RoutedEventArgs>? BackRequested;

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public bool IsPaneOpen { get => (bool)GetValue(IsPaneOpenProperty); set => SetValue(IsPaneOpenProperty, value); }
    public Visibility IsBackButtonVisible { get => (Visibility)GetValue(IsBackButtonVisibleProperty); set => SetValue(IsBackButtonVisibleProperty, value); }
    public IEnumerable? MenuItemsSource { get => (IEnumerable?)GetValue(MenuItemsSourceProperty); set => SetValue(MenuItemsSourceProperty, value); }
    public BreadcrumbBar? BreadcrumbBar { get => (BreadcrumbBar?)GetValue(BreadcrumbBarProperty); set => SetValue(BreadcrumbBarProperty, value); }

    public void SetServiceProvider(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

    public void SetPageProviderService(INavigationViewPageProvider pageProvider) => _pageProvider = pageProvider;

    public bool Navigate(Type pageType, object? dataContext = null)
    {
        _hierarchy.Clear();
        return Show(pageType, dataContext, true);
    }

    public bool NavigateWithHierarchy(Type pageType, object? dataContext = null) => Show(pageType, dataContext, true);

    public bool GoBack()
    {
        if (_history.Count < 2) return false;
        _history.RemoveAt(_history.Count - 1);
        if (_hierarchy.Count > 0) _hierarchy.RemoveAt(_hierarchy.Count - 1);
        var (type, dataContext) = _history[^1];
        if (_hierarchy.Count > 0) _hierarchy.RemoveAt(_hierarchy.Count - 1);
        return Show(type, dataContext, false);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _frame = GetTemplateChild("PART_Frame") as Frame;
        if (_frame is not null) _frame.Content = _currentPage;
        if (GetTemplateChild("PART_MenuItems") is ListBox menu)
            menu.SelectionChanged += (_, _) =>
            {
                if (menu.SelectedItem is NavigationViewItem { TargetPageType: { } type }) Navigate(type);
            };
        if (GetTemplateChild("PART_BackButton") is System.Windows.Controls.Button back)
            back.Click += (_, e) =>
            {
                BackRequested?.Invoke(this, e);
                GoBack();
            };
    }

    private bool Show(Type pageType, object? dataContext, bool record)
    {
        var page = _pageProvider?.GetPage(pageType) ?? _serviceProvider?.GetService(pageType) ?? Activator.CreateInstance(pageType);
        if (page is null) return false;
        if (dataContext is not null && page is FrameworkElement element) element.DataContext = dataContext;
        if (record) _history.Add((pageType, dataContext));
        _hierarchy.Add(page is Page { Title: { Length: > 0 } title } ? title : pageType.Name);
        _currentPage = page;
        if (_frame is not null) _frame.Content = page;
        if (BreadcrumbBar is not null) BreadcrumbBar.ItemsSource = _hierarchy.ToArray();
        return true;
    }
}
