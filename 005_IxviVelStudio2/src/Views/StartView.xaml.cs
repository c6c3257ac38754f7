using BelsaBex.Ots.Models;
using IxviVelStudio2.Project;
using IxviVelStudio2.Services;
using IxviVelStudio2.UserControls;
using IxviVelStudio2.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxviVelStudio2.Views;

/// <summary>
/// A user control representing the start view of the application.
/// </summary>
public partial class StartView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StartView"/> class.
    /// </summary>
    public StartView()
    {
        this.InitializeComponent();

        // The compare tool appears only when started in dev mode.
        this.CompareTool.Visibility = CommandLineArgsService.Instance.IsInDevMode ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Handles the mouse double-click event on the quick connect list view.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void QuickConnectListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (this.DataContext is not StartViewModel viewModel)
            return;

        // OriginalSource is the innermost element under the pointer. Its inherited DataContext
        // identifies the clicked row.
        if (e.OriginalSource is not FrameworkElement element)
            return;

        // Clicks on empty list space carry a context that is not a DriveView, so they are ignored.
        if (element.DataContext is DriveView connectionInfo)
            viewModel.QuickConnectionSelected([connectionInfo]);
    }

    /// <summary>
    /// Handles the selection changed event on the quick connect list view.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void DriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Cast throws if the list holds an item that is not a DriveView.
        if (this.DataContext is StartViewModel viewModel)
            viewModel.SelectedQuickConnections = sender is ListView control
                ? [.. control.SelectedItems.Cast<DriveView>()]
                : null;
    }

    /// <summary>
    /// Handles the mouse double-click event on the data grid.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (this.DataContext is StartViewModel viewModel
            && this.RecentFilesDataGrid.SelectedItem is RecentFileModel fileInfo)
            await viewModel.OpenFile(fileInfo.FilePath, true).ConfigureAwait(false);
    }

    /// <summary>
    /// The grid would otherwise swallow the wheel and stop the whole page from scrolling.
    /// </summary>
    private void RecentFilesDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // A positive Delta means wheel up. For example, a Delta of 120 at offset 300 moves to 180,
        // and the ScrollViewer clamps the result at 0.
        this.MainScroller.ScrollToVerticalOffset(this.MainScroller.VerticalOffset - e.Delta);
        e.Handled = true;
    }
}
