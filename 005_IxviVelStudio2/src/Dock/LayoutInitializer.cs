/*
 * Customizes AvalonDock placement so that tool windows are grouped into one named pane per default
 * side, creating each pane on demand, while documents keep AvalonDock's own placement.
 * AfterInsertAnchorable gives a pane its size when it receives its first tool, and it activates
 * the tool.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AvalonDock.Layout;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Dock;

public class LayoutInitializer : ILayoutUpdateStrategy
{
    // ReSharper disable once InconsistentNaming
    private const bool AutomaticallyPosition = false;

    // ReSharper disable once InconsistentNaming
    private const bool ManuallyPosition = true;

    /// <summary>
    /// Returning true tells AvalonDock the anchorable is already placed, while false leaves
    /// placement to AvalonDock; content that is not an ITool takes the false path.
    /// </summary>
    public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow,
        ILayoutContainer destinationContainer)
    {
        if (anchorableToShow.Content is not ITool { DefaultLocation: var location }) return false;
        var paneName = GetPaneName(location);

        // check to see if there is a pane for the tool already:
        var existingPane = layout.Descendents().OfType<LayoutAnchorablePane>()
            .FirstOrDefault(d => d.Name == paneName);

        // Panes are matched by Name, so all tools with the same DefaultLocation share one pane;
        // for example, every Left tool goes into LeftPane.
        if (existingPane == null)
        {
            var orientation = GetOrientation(location);
            // If no panel of the matching orientation exists, the new pane is not attached to the
            // layout, and the tool is left to AvalonDock's default placement.
            existingPane = CreateAnchorablePane(layout, orientation, paneName);
            if (existingPane.Parent == null) return false;
        }

        existingPane.Children.Add(anchorableToShow);
        return true;
    }

    private static string GetPaneName(ToolLocation location)
    {
        return location switch
        {
            ToolLocation.Left => "LeftPane",
            ToolLocation.Right => "RightPane",
            ToolLocation.Top => "TopPane",
            ToolLocation.Bottom => "BottomPane",
            _ => throw new ArgumentOutOfRangeException(nameof(location)),
        };
    }

    /// <summary>
    /// Left and right panes belong in a horizontal panel, which lays children side by side, and top
    /// and bottom panes belong in a vertical one.
    /// </summary>
    private static Orientation GetOrientation(ToolLocation location)
    {
        return location switch
        {
            ToolLocation.Left or ToolLocation.Right => Orientation.Horizontal,
            ToolLocation.Top or ToolLocation.Bottom => Orientation.Vertical,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private static LayoutAnchorablePane CreateAnchorablePane(LayoutRoot layout, Orientation orientation,
        string paneName)
    {
        // Takes the first panel of that orientation found anywhere in the tree, and the new pane
        // is appended after its existing children.
        var parentGroup = layout.Descendents().OfType<LayoutPanel>()
            .FirstOrDefault(d => d.Orientation == orientation);

        var result = new LayoutAnchorablePane { Name = paneName };
        if (parentGroup != null)
        {
            parentGroup.Children.Add(result);
        }

        return result;
    }


    public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
    {
        if (anchorableShown.Content is not ITool tool) return;

        // Only the first tool in a pane sets its 256-pixel size, so tools that join later leave
        // the pane's size unchanged.
        if (anchorableShown.Parent is LayoutAnchorablePane { ChildrenCount: 1 } pane)
        {
            switch (tool.DefaultLocation)
            {
                case ToolLocation.Left or ToolLocation.Right:
                    // set the default width of the pane
                    pane.DockWidth = new GridLength(256, GridUnitType.Pixel);
                    break;
                case ToolLocation.Top or ToolLocation.Bottom:
                    pane.DockHeight = new GridLength(256, GridUnitType.Pixel);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tool.DefaultLocation));
            }
        }

        // Every tool that reaches this line becomes active, whether or not its pane is new.
        anchorableShown.IsActive = true;
    }

    public bool BeforeInsertDocument(
        LayoutRoot layout,
        LayoutDocument anchorableToShow,
        ILayoutContainer destinationContainer)
    {
        // Return false to let AvalonDock automatically add the LayoutDocument
        return false;
    }

    public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
    {
        // Do nothing
    }
}
