/*
 * A document tab: title, description, file path, tooltip and id, plus a dirty flag, a close
 * command, an async save returning SaveResult, tidy-up, online state and a tab-title method.
 */
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Project;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxviVelStudio2.ViewModels;

public interface ITabItem
{
    string Title { get; }

    string Description { get; }

    string FilePath { get; }

    string ToolTip { get; }

    string Id { get; }

    bool IsDirty { get; }

    ICommand CloseCommand { get; }

    Task<SaveResult> SaveWorkAsync();

    void TidyUp();

    OnlineMode OnlineMode { get; }

    bool IsOnline { get; }

    string GetTabTitle();
}
