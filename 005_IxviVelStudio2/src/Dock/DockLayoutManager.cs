/*
 * Tracks open document tabs and tool windows by id, refuses duplicates, and makes every change to
 * the collections through the dispatcher service. Adding a tab whose id is already open activates
 * the existing tab instead, and any change to ActiveDocument raises ActiveDocumentChanged. Closing
 * by id runs the item's own close command, while the no-saving variant calls TidyUp and removes
 * items directly.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Resources;
using IxviVelStudio2.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IDispatcherService = BelsaBex.Ots.Services.IDispatcherService;

namespace IxviVelStudio2.Dock;

public partial class DockLayoutManager : ObservableObject, IDockLayoutManager
{
    private readonly ObservableCollection<ITabItem> _tabs = [];
    private readonly ObservableCollection<ITool> _tools = [];
    private readonly IDispatcherService _dispatcherService;

    [ObservableProperty] private ITabItem? _activeDocument;

    public DockLayoutManager(IDispatcherService dispatcherService)
    {
        _dispatcherService = dispatcherService;
        TranslationSource.Instance.CultureChanged += Instance_CultureChanged;
    }

    /// <summary>
    /// Each access wraps the live collection in a new read-only view, so later changes still show
    /// through it, but every call returns a different wrapper.
    /// </summary>
    public ReadOnlyObservableCollection<ITool> Tools => new(_tools);
    public ReadOnlyObservableCollection<ITabItem> Tabs => new(_tabs);

    public event EventHandler? ActiveDocumentChanged;

    partial void OnActiveDocumentChanged(ITabItem? value)
    {
        ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// This check has a side effect: an already open tab with the id becomes the active document.
    /// </summary>
    public bool CanAddTab(string id)
    {
        var openedTab = _tabs.FirstOrDefault(openedTab => openedTab.Id == id);
        if (openedTab != null)
        {
            ActiveDocument = openedTab;
        }

        return openedTab == null;
    }

    public bool AddTab(ITabItem tab)
    {
        var canAddTab = CanAddTab(tab.Id);

        if (!canAddTab) return false;
        // The add and the activation run together on the dispatcher, so the tab is in the
        // collection before it becomes active.
        _dispatcherService.Invoke(() =>
        {
            _tabs.Add(tab);
            ActiveDocument = tab;
        });

        return canAddTab;
    }

    public bool CanAddTool(string id) => _tools.All(tool => tool.Id != id);

    public void AddTool(ITool tool)
    {
        if (!CanAddTool(tool.Id)) return;
        _dispatcherService.Invoke(() => { _tools.Add(tool); });
    }

    public void Close(ITabItem tab)
    {
        _dispatcherService.Invoke(() => _tabs.Remove(tab));
    }

    public void Close(ITool tool)
    {
        _dispatcherService.Invoke(() => _tools.Remove(tool));
    }

    public void Close(string id)
    {
        var tab = _tabs.FirstOrDefault(tab => tab.Id == id);

        if (tab != null)
        {
            // Tabs take priority: when a tab has the id, a tool with the same id is left open.
            tab.CloseCommand?.Execute(null);
            return;
        }

        var tool = _tools.FirstOrDefault(tool => tool.Id == id);

        tool?.CloseCommand?.Execute(null);
    }

    public void CloseWhereIdContains(string id)
    {
        // ToArray snapshots the matches because closing can remove items from the collection
        // during the loop. Contains matches substrings, so "abc" closes both "abc-1" and "x-abc".
        foreach (var tab in _tabs.Where(tab => tab.Id.Contains(id)).ToArray())
        {
            tab.CloseCommand?.Execute(null);
        }

        foreach (var tool in _tools.Where(tool => tool.Id.Contains(id)).ToArray())
        {
            tool.CloseCommand?.Execute(null);
        }
    }

    public void CloseWhereIdContainsNoSaving(string id)
    {
        foreach (var tab in _tabs.Where(tab => tab.Id.Contains(id)).ToArray())
        {
            tab.TidyUp();
            Close(tab);
        }

        foreach (var tool in _tools.Where(tool => tool.Id.Contains(id)).ToArray())
        {
            tool.TidyUp();
            Close(tool);
        }
    }

    #region Events
    /// <summary>
    /// Raises a property change named Title on the manager itself, once per open tool and tab,
    /// rather than on the items.
    /// </summary>
    private void Instance_CultureChanged(object? sender, EventArgs e)
    {
        _dispatcherService.Invoke(() =>
        {
            foreach (var t in _tools)
            {
                OnPropertyChanged("Title");
            }

            foreach (var t in _tabs)
            {
                OnPropertyChanged("Title");
            }
        });
    }

    #endregion
}
