/*
 * Declares the docking surface for tabs and tools. Both are exposed as read-only observable
 * collections. Tabs have a settable active document that comes with a change event. Either kind
 * can be checked by id before it is added, and closed by instance, by exact id or by an id
 * substring.
 */
using System.Collections.ObjectModel;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Dock
{
    public interface IDockLayoutManager
    {
        ReadOnlyObservableCollection<ITool> Tools { get ; }

        ReadOnlyObservableCollection<ITabItem> Tabs { get ; }

        ITabItem ActiveDocument { get ; set ; }

        /// <summary>
        /// Checks by id string alone, before any ITabItem is passed to AddTab; AddTab answers with
        /// a bool, while AddTool returns nothing.
        /// </summary>
        bool CanAddTab(string id);

        /// <summary>
        /// Adds the tab.
        /// </summary>
        /// <param name="tab"></param>
        /// <seealso cref="ITabItem.Id"/>
        bool AddTab(ITabItem tab);

        bool CanAddTool(string id);

        /// <summary>
        /// Adds the tool.
        /// </summary>
        /// <param name="tool"></param>
        /// <seealso cref="ITool.Id"/>
        void AddTool(ITool tool);

        void Close(ITabItem tab);

        void Close(ITool tool);

        void Close(string id);

        void CloseWhereIdContains(string id);

        void CloseWhereIdContainsNoSaving(string id);

        event EventHandler ActiveDocumentChanged;
    }
}
