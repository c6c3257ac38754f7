/*
 * Closes a tab item or a tool pane by forwarding it to the injected dock layout manager. The two
 * overloads differ only in the argument type they pass on.
 */
using BelsaBex.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.ViewModels;
using AvalonDock.Layout;
using IxviVelStudio2.Resources.Strings;

namespace IxviVelStudio2.Services
{
    public class ViewCloser : IViewCloser
    {
        private readonly IDockLayoutManager _dockLayoutManager;

        public ViewCloser(
            IDockLayoutManager dockLayoutManager)
        {
            _dockLayoutManager = dockLayoutManager;
        }

        public void Close(ITabItem itemToClose)
        {
            
            _dockLayoutManager.Close(itemToClose);
   
        }

        public void Close(ITool itemToClose)
        {
            _dockLayoutManager.Close(itemToClose);

        }
    }
}
