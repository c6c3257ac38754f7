/*
 * A dockable "Lua globals" tool panel with no state to save. Saving reports nothing to save,
 * tidy-up does nothing, and closing asks the dock layout manager from the app host to remove this
 * panel. It docks right by default and reports itself offline.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Project;
using IxviVelStudio2.Dock;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;

namespace IxviVelStudio2.Views;

public partial class LuaGlobals : UserControl, ITool
{
    public LuaGlobals()
    {
        InitializeComponent();
    }

    // ITool interface properties and methods

    public string Title => "Lua globals";
    /// <summary>
    /// Id is the same string as Title.
    /// </summary>
    public string Id => Title;

    public Task<SaveResult> SaveWorkAsync()
    {
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        // No-op in the framework now
    }

    /// <summary>
    /// A new command is built on every read, and the layout manager is looked up only when it runs.
    /// </summary>
    public System.Windows.Input.ICommand CloseCommand => new RelayCommand(() => AppHost.Instance.GetRequiredService<IDockLayoutManager>().Close(this));

    public ToolLocation DefaultLocation => ToolLocation.Right;

    public OnlineMode OnlineMode => Device.DefaultOnlineMode;

    public bool IsOnline => false;
}
