/*
 * A docked tool: title and id, close command, async save returning SaveResult, tidy-up, a default
 * dock side and online state; it shares most of these members with ITabItem.
 */
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Project;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxviVelStudio2.ViewModels
{
    public interface ITool
    {
        string Title { get; }

        string Id { get; }

        ICommand CloseCommand { get; }

        Task<SaveResult> SaveWorkAsync();

        void TidyUp();

        ToolLocation DefaultLocation { get; }

        OnlineMode OnlineMode { get; }

        bool IsOnline { get; }
    }
}
