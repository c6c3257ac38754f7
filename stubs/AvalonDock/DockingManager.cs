// Stand-in for AvalonDock's DockingManager and layout items (AvalonDock, AvalonDock.Controls): a plain docking host that shows the layout's panes as tab controls in split grids.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    /// <summary>The tab that shows one document or tool; its DataContext is itself, so styles bind Model.*.</summary>
    public class LayoutItem : TabItem
    {
        public static readonly DependencyProperty TitleProperty = Register<string?>(nameof(Title), null);
        public static readonly DependencyProperty ContentIdProperty = Register<string?>(nameof(ContentId), null);
        public static readonly DependencyProperty CanCloseProperty = Register(nameof(CanClose), true);
        /// <summary>
        /// The close command defaults to null here, so the × button does nothing unless a style
        /// binds a command, unlike AvalonDock, whose LayoutItem starts with a default close command
        /// that closes its layout content.
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty = Register<ICommand?>(nameof(CloseCommand), null);

        internal LayoutItem(LayoutContent element)
        {
            LayoutElement = element;
            Model = element.Content;
            DataContext = this;
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
            var close = new Button { Content = "\u00D7", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
            close.SetBinding(Button.CommandProperty, new Binding(nameof(CloseCommand)) { Source = this });
            close.SetBinding(VisibilityProperty, new Binding(nameof(CanClose)) { Source = this, Converter = new BooleanToVisibilityConverter() });
            Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { title, close } };
        }

        public object? Model { get; }

        public LayoutContent LayoutElement { get; }

        /// <summary>
        /// Title and ContentId live only on this tab and are never copied to or from LayoutElement,
        /// unlike AvalonDock, where a LayoutItem's Title and ContentId stay in step with those of
        /// its layout content.
        /// </summary>
        public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string? ContentId { get => (string?)GetValue(ContentIdProperty); set => SetValue(ContentIdProperty, value); }
        public bool CanClose { get => (bool)GetValue(CanCloseProperty); set => SetValue(CanCloseProperty, value); }
        public ICommand? CloseCommand { get => (ICommand?)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }

        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(LayoutItem), new PropertyMetadata(defaultValue));
    }

    public class LayoutDocumentItem : LayoutItem
    {
        internal LayoutDocumentItem(LayoutDocument document) : base(document)
        {
        }
    }

    public class LayoutAnchorableItem : LayoutItem
    {
        internal LayoutAnchorableItem(LayoutAnchorable anchorable) : base(anchorable)
        {
        }
    }
}

namespace AvalonDock
{
    /// <summary>
    /// Keeps a layout document for each item of DocumentsSource and a layout anchorable for each
    /// item of AnchorablesSource, placed by the LayoutUpdateStrategy or else in the first pane of
    /// their kind. Panels become grids with splitters, panes become tab controls; each item's view
    /// comes once from LayoutItemTemplateSelector and its tab's style from
    /// LayoutItemContainerStyleSelector. The selected document is ActiveContent, both ways.
    /// </summary>
    [ContentProperty(nameof(Layout))]
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty LayoutProperty = Register<LayoutRoot?>(nameof(Layout), null, (m, e) => m.OnLayoutChanged(e.OldValue as LayoutRoot));
        public static readonly DependencyProperty DocumentsSourceProperty = Register<IEnumerable?>(nameof(DocumentsSource), null, (m, e) => m.OnSourceChanged(e, true));
        public static readonly DependencyProperty AnchorablesSourceProperty = Register<IEnumerable?>(nameof(AnchorablesSource), null, (m, e) => m.OnSourceChanged(e, false));
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DockingManager)d).OnActiveContentChanged(e.NewValue)));
        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = Register<DataTemplateSelector?>(nameof(LayoutItemTemplateSelector), null, null);
        public static readonly DependencyProperty LayoutItemContainerStyleSelectorProperty = Register<StyleSelector?>(nameof(LayoutItemContainerStyleSelector), null, null);
        public static readonly DependencyProperty LayoutUpdateStrategyProperty = Register<ILayoutUpdateStrategy?>(nameof(LayoutUpdateStrategy), null, null);

        private readonly List<TabControl> _tabControls = [];
        private bool _building;

        public DockingManager()
        {
            // The layout starts with an empty root panel, and a pane is added only when the first
            // document or tool arrives, unlike AvalonDock, whose default layout already holds a
            // document pane.
            Layout = new LayoutRoot();
        }

        public LayoutRoot Layout { get => (LayoutRoot)GetValue(LayoutProperty); set => SetValue(LayoutProperty, value); }
        public IEnumerable? DocumentsSource { get => (IEnumerable?)GetValue(DocumentsSourceProperty); set => SetValue(DocumentsSourceProperty, value); }
        public IEnumerable? AnchorablesSource { get => (IEnumerable?)GetValue(AnchorablesSourceProperty); set => SetValue(AnchorablesSourceProperty, value); }
        public object? ActiveContent { get => GetValue(ActiveContentProperty); set => SetValue(ActiveContentProperty, value); }
        public DataTemplateSelector? LayoutItemTemplateSelector { get => (DataTemplateSelector?)GetValue(LayoutItemTemplateSelectorProperty); set => SetValue(LayoutItemTemplateSelectorProperty, value); }
        public StyleSelector? LayoutItemContainerStyleSelector { get => (StyleSelector?)GetValue(LayoutItemContainerStyleSelectorProperty); set => SetValue(LayoutItemContainerStyleSelectorProperty, value); }
        public ILayoutUpdateStrategy? LayoutUpdateStrategy { get => (ILayoutUpdateStrategy?)GetValue(LayoutUpdateStrategyProperty); set => SetValue(LayoutUpdateStrategyProperty, value); }

        private IEnumerable<LayoutContent> Contents => Layout.Descendents().OfType<LayoutContent>();

        private void OnLayoutChanged(LayoutRoot? oldLayout)
        {
            if (oldLayout is not null) oldLayout.Changed -= BuildView;
            Layout.Changed += BuildView;
            Sync(true);
            Sync(false);
            BuildView();
        }

        private void OnSourceChanged(DependencyPropertyChangedEventArgs e, bool documents)
        {
            NotifyCollectionChangedEventHandler handler = documents ? DocumentsSource_CollectionChanged : AnchorablesSource_CollectionChanged;
            if (e.OldValue is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= handler;
            if (e.NewValue is INotifyCollectionChanged newSource) newSource.CollectionChanged += handler;
            Sync(documents);
        }

        private void DocumentsSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Sync(true);

        private void AnchorablesSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Sync(false);

        /// <summary>Removes the contents whose model left the source and adds those that joined it.</summary>
        private void Sync(bool documents)
        {
            if (Layout is null) return;
            var models = (documents ? DocumentsSource : AnchorablesSource)?.Cast<object>().ToList() ?? [];
            foreach (var content in Contents.Where(c => c is LayoutDocument == documents).ToArray())
                if (!models.Contains(content.Content!))
                {
                    content.Parent?.RemoveChild(content);
                    content.Item = null;
                }

            var shown = Contents.Select(c => c.Content).ToHashSet();
            foreach (var model in models.Where(m => !shown.Contains(m)))
            {
                if (documents) AddDocument(new LayoutDocument { Content = model });
                else AddAnchorable(new LayoutAnchorable { Content = model });
            }
        }

        private void AddDocument(LayoutDocument document)
        {
            var pane = Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (LayoutUpdateStrategy?.BeforeInsertDocument(Layout, document, (ILayoutContainer?)pane ?? Layout.RootPanel) != true)
                (pane ?? AddPane(new LayoutDocumentPane())).Children.Add(document);
            CreateItem(document);
            LayoutUpdateStrategy?.AfterInsertDocument(Layout, document);
        }

        private void AddAnchorable(LayoutAnchorable anchorable)
        {
            var pane = Layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (LayoutUpdateStrategy?.BeforeInsertAnchorable(Layout, anchorable, (ILayoutContainer?)pane ?? Layout.RootPanel) != true)
                (pane ?? AddPane(new LayoutAnchorablePane())).Children.Add(anchorable);
            CreateItem(anchorable);
            LayoutUpdateStrategy?.AfterInsertAnchorable(Layout, anchorable);
        }

        private T AddPane<T>(T pane) where T : LayoutElement
        {
            Layout.RootPanel.Children.Add(pane);
            return pane;
        }

        /// <summary>Makes the content's tab, its view (made once, so it keeps its state) and its style.</summary>
        private void CreateItem(LayoutContent content)
        {
            LayoutItem item = content is LayoutDocument document ? new LayoutDocumentItem(document) : new LayoutAnchorableItem((LayoutAnchorable)content);
            var template = LayoutItemTemplateSelector?.SelectTemplate(content.Content, item);
            if (template?.LoadContent() is FrameworkElement view)
            {
                view.DataContext = content.Content;
                item.Content = view;
            }
            else
            {
                item.Content = content.Content;
            }

            item.Style = LayoutItemContainerStyleSelector?.SelectStyle(content.Content, item) ?? item.Style;
            content.Item = item;
            BuildView();
        }

        private void OnActiveContentChanged(object? model)
        {
            if (_building || model is null) return;
            var content = Contents.FirstOrDefault(c => ReferenceEquals(c.Content, model));
            if (content?.Item is { } item) item.IsSelected = true;
        }

        /// <summary>
        /// Every layout change throws away all grids and tab controls and builds them anew from the
        /// layout, unlike AvalonDock, which keeps its controls; floating windows, auto-hide and
        /// drag-to-dock are missing from this stub.
        /// </summary>
        private void BuildView()
        {
            _building = true;
            try
            {
                foreach (var tabs in _tabControls) tabs.Items.Clear();
                _tabControls.Clear();
                Content = Layout is null ? null : Build(Layout.RootPanel);
                var active = Contents.FirstOrDefault(c => ReferenceEquals(c.Content, ActiveContent));
                if (active?.Item is { } item) item.IsSelected = true;
            }
            finally
            {
                _building = false;
            }
        }

        private UIElement? Build(LayoutElement element) => element switch
        {
            LayoutPanel panel => BuildPanel(panel),
            LayoutDocumentPane pane => BuildTabs(pane.Children, Dock.Top),
            LayoutAnchorablePane { ChildrenCount: > 0 } pane => BuildTabs(pane.Children, Dock.Bottom),
            _ => null
        };

        private Grid? BuildPanel(LayoutPanel panel)
        {
            var horizontal = panel.Orientation == Orientation.Horizontal;
            var parts = panel.Children.Select(child => (Child: child, View: Build(child))).Where(p => p.View is not null).ToList();
            if (parts.Count == 0) return null;
            var grid = new Grid();
            for (var i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                    AddCell(grid, horizontal, new GridLength(5), new GridSplitter
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext
                    });
                var size = parts[i].Child is LayoutAnchorablePane pane ? (horizontal ? pane.DockWidth : pane.DockHeight) : new GridLength(1, GridUnitType.Star);
                AddCell(grid, horizontal, size, parts[i].View!);
            }

            return grid;
        }

        private static void AddCell(Grid grid, bool horizontal, GridLength size, UIElement view)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(view, grid.RowDefinitions.Count - 1);
            }

            grid.Children.Add(view);
        }

        private TabControl BuildTabs(IEnumerable<LayoutContent> contents, Dock tabPlacement)
        {
            var tabs = new TabControl { TabStripPlacement = tabPlacement };
            foreach (var content in contents)
                if (content.Item is { } item) tabs.Items.Add(item);
            tabs.SelectionChanged += (_, e) =>
            {
                // Only selecting a document tab sets ActiveContent, and selecting a tool tab
                // leaves it unchanged, unlike AvalonDock, where an active anchorable also becomes
                // ActiveContent.
                if (!_building && ReferenceEquals(e.OriginalSource, tabs) && tabs.SelectedItem is LayoutDocumentItem item)
                    ActiveContent = item.Model;
            };
            _tabControls.Add(tabs);
            return tabs;
        }

        private static DependencyProperty Register<T>(string name, T defaultValue, Action<DockingManager, DependencyPropertyChangedEventArgs>? changed) =>
            DependencyProperty.Register(name, typeof(T), typeof(DockingManager),
                new PropertyMetadata(defaultValue, changed is null ? null : (d, e) => changed((DockingManager)d, e)));
    }
}
