/*
 * Picks a style per docked item: ITool items get ToolStyle, ITabItem items get TabStyle, and
 * anything else falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Dock;

internal class PanesStyleSelector : StyleSelector
{
    public Style ToolStyle { get; set; } = null!;
    public Style TabStyle { get; set; } = null!;

    public override Style SelectStyle(object item, DependencyObject container)
    {
        // ITool is tested first, so an item implementing both interfaces gets ToolStyle.
        return item switch
        {
            ITool => ToolStyle,
            ITabItem => TabStyle,
            _ => base.SelectStyle(item, container),
        };
    }
}
