// Stand-in for AvalonDock's layout model (AvalonDock.Layout): panels and panes that hold documents and tools, and the strategy that places them.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AvalonDock.Controls;

namespace AvalonDock.Layout;

public abstract class LayoutElement
{
    public ILayoutContainer? Parent { get; internal set; }
}

public interface ILayoutContainer
{
    IEnumerable<LayoutElement> Children { get; }

    int ChildrenCount { get; }

    void RemoveChild(LayoutElement element);
}

/// <summary>A layout element holding children of one kind; each child's Parent follows the collection.</summary>
[ContentProperty(nameof(Children))]
public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer
    where T : LayoutElement
{
    protected LayoutGroup()
    {
        Children.CollectionChanged += (_, e) =>
        {
            foreach (var child in e.OldItems?.OfType<T>() ?? []) child.Parent = null;
            foreach (var child in e.NewItems?.OfType<T>() ?? []) child.Parent = this;
            LayoutRoot.Of(this)?.OnChanged();
        };
    }

    public ObservableCollection<T> Children { get; } = [];

    public int ChildrenCount => Children.Count;

    IEnumerable<LayoutElement> ILayoutContainer.Children => Children;

    public void RemoveChild(LayoutElement element)
    {
        if (element is T child) Children.Remove(child);
    }
}

/// <summary>Something docked: a document or a tool, holding the view model it shows.</summary>
public abstract class LayoutContent : LayoutElement
{
    private bool _isActive;

    public object? Content { get; set; }

    public string? Title { get; set; }

    public string? ContentId { get; set; }

    /// <summary>Setting it brings the content's tab to the front.</summary>
    public bool IsActive
    {
        get => _isActive;
        set
        {
            _isActive = value;
            if (value) Item?.Dispatcher.BeginInvoke(() => Item.IsSelected = true);
        }
    }

    internal LayoutItem? Item { get; set; }
}

public class LayoutDocument : LayoutContent;

public class LayoutAnchorable : LayoutContent;

public class LayoutDocumentPane : LayoutGroup<LayoutContent>;

public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
{
    public string? Name { get; set; }

    public GridLength DockWidth { get; set; } = new(1, GridUnitType.Star);

    public GridLength DockHeight { get; set; } = new(1, GridUnitType.Star);
}

public class LayoutPanel : LayoutGroup<LayoutElement>
{
    public Orientation Orientation { get; set; }
}

/// <summary>The top of a layout; any change below it is reported to the docking manager that shows it.</summary>
[ContentProperty(nameof(RootPanel))]
public class LayoutRoot : LayoutElement, ILayoutContainer
{
    private LayoutPanel _rootPanel = new();

    public LayoutRoot()
    {
        _rootPanel.Parent = this;
    }

    public LayoutPanel RootPanel
    {
        get => _rootPanel;
        set
        {
            _rootPanel = value;
            value.Parent = this;
            OnChanged();
        }
    }

    IEnumerable<LayoutElement> ILayoutContainer.Children => [RootPanel];

    int ILayoutContainer.ChildrenCount => 1;

    void ILayoutContainer.RemoveChild(LayoutElement element)
    {
    }

    /// <summary>Every element below the root, depth first.</summary>
    public IEnumerable<LayoutElement> Descendents()
    {
        var stack = new Stack<LayoutElement>([RootPanel]);
        while (stack.Count > 0)
        {
            var element = stack.Pop();
            yield return element;
            if (element is ILayoutContainer container)
                foreach (var child in container.Children.Reverse()) stack.Push(child);
        }
    }

    internal event Action? Changed;

    internal void OnChanged() => Changed?.Invoke();

    internal static LayoutRoot? Of(LayoutElement element)
    {
        LayoutElement? current = element;
        while (current is not null and not LayoutRoot) current = current.Parent as LayoutElement;
        return current as LayoutRoot;
    }
}

/// <summary>Places documents and tools; returning false from a Before method leaves the default placement.</summary>
public interface ILayoutUpdateStrategy
{
    bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);

    void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);

    bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);

    void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
}
