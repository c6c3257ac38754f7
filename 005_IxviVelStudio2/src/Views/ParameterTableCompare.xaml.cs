using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxviVelStudio2.Views;

/// <summary>
/// A user control for comparing parameter tables.
/// </summary>
public partial class ParameterTableCompare
{
    /// <summary>
    /// Set while one grid's selection handler runs, so the change it causes in the other grid is
    /// ignored instead of wiping the view model's selection.
    /// </summary>
    private bool _isClearingSelection = false;
    /// <summary>
    /// Set while one viewer copies its offsets to the other, so the ScrollChanged this raises on
    /// the other viewer does not copy back.
    /// </summary>
    private bool _isScrolling;
    private ScrollViewer? _leftScrollViewer;
    private ScrollViewer? _rightScrollViewer;

    private readonly Dictionary<int, double> _rowHeights = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterTableCompare"/> class.
    /// </summary>
    public ParameterTableCompare()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets the ScrollViewer from a DataGrid.
    /// </summary>
    /// <param name="dg">The DataGrid.</param>
    /// <returns>The ScrollViewer.</returns>
    private ScrollViewer? GetScrollViewerFromDataGrid(DataGrid dg)
    {
        // Assumes the DataGrid template is applied and its first visual child holds the
        // ScrollViewer as its first child. GetChild throws if the grid has no visual children yet.
        DependencyObject child = VisualTreeHelper.GetChild(dg, 0);
        return VisualTreeHelper.GetChild(child, 0) as ScrollViewer;
    }

    /// <summary>
    /// Called when the user control is loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this._leftScrollViewer = this.GetScrollViewerFromDataGrid(this.LeftParameterView);
        this._rightScrollViewer = this.GetScrollViewerFromDataGrid(this.RightParameterView);

        // The lookup yields null when the template differs. Scroll sync is then skipped for that
        // side instead of failing.
        if (this._leftScrollViewer is not null)
        {
            this._leftScrollViewer.ScrollChanged += this.sv1_ScrollChanged;
        }

        if (this._rightScrollViewer is not null)
        {
            this._rightScrollViewer.ScrollChanged += this.sv2_ScrollChanged;
        }

        // Equalize row heights between the two DataGrids.
        if (this.DataContext is ParameterTableCompareViewModel viewModel)
            viewModel.SetRowHeightsEqualToTallest = this.SetRowHeightsEqualToTallest;
    }

    /// <summary>
    /// Called when the Left scroll viewer is scrolled.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void sv1_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // A programmatic scroll on the right viewer raises its own ScrollChanged. Without this
        // guard, the two viewers would keep echoing offsets to each other.
        if (this._isScrolling)
        {
            return;
        }

        this._isScrolling = true;
        // Refreshing the target's layout first updates its extent, so the offset is not clamped to
        // a stale scroll range.
        this._rightScrollViewer?.UpdateLayout();

        if (this._leftScrollViewer is not null)
        {
            this._rightScrollViewer?.ScrollToVerticalOffset(this._leftScrollViewer.VerticalOffset);
            this._rightScrollViewer?.ScrollToHorizontalOffset(this._leftScrollViewer.HorizontalOffset);
        }

        this._isScrolling = false;
    }

    /// <summary>
    /// Called when the Right scroll viewer is scrolled.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void sv2_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Mirror of the left handler. The shared flag stops the echo in both directions.
        if (this._isScrolling)
        {
            return;
        }

        this._isScrolling = true;
        // Same layout refresh as on the left, so the left viewer's extent is current before its
        // offset is set.
        this._leftScrollViewer?.UpdateLayout();

        if (this._rightScrollViewer is not null)
        {
            this._leftScrollViewer?.ScrollToVerticalOffset(this._rightScrollViewer.VerticalOffset);
            this._leftScrollViewer?.ScrollToHorizontalOffset(this._rightScrollViewer.HorizontalOffset);
        }

        this._isScrolling = false;
    }

    /// <summary>
    /// Sets the row heights of the left and right DataGrids to be equal to the tallest row.
    /// </summary>
    private void SetRowHeightsEqualToTallest()
    {
    }

    /// <summary>
    /// Sets the row heights of the left and right DataGrids to be equal to the tallest row.
    /// </summary>
    private void SetRowHeightsEqualToTallest(DataGrid left, DataGrid right)
    {
        left.UpdateLayout();
        right.UpdateLayout();
        // Only rows present in both grids are matched. Extra rows in the longer grid keep their
        // own height.
        int rowCount = Math.Min(left.Items.Count, right.Items.Count);

        for (int i = 0; i < rowCount; i++)
        {
            // Returns null for rows not yet generated, for example under virtualization. Those
            // rows are skipped.
            FrameworkElement? leftRow = (FrameworkElement?)left.ItemContainerGenerator.ContainerFromIndex(i);
            FrameworkElement? rightRow = (FrameworkElement?)right.ItemContainerGenerator.ContainerFromIndex(i);

            if (leftRow is not null && rightRow is not null)
            {
                // Rows of equal height are left alone. Assigning Height fixes the row, so it no
                // longer follows later content changes.
                if (leftRow.ActualHeight > rightRow.ActualHeight)
                {
                    rightRow.Height = leftRow.ActualHeight;
                }
                else if (rightRow.ActualHeight > leftRow.ActualHeight)
                {
                    leftRow.Height = rightRow.ActualHeight;
                }
            }
        }
    }

    /// <summary>
    /// Called when the selection of the right DataGrid changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void RightParameterView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Prevent recursion from flooding the view model.
        if (this._isClearingSelection)
        {
            return;
        }
        // Clearing the left grid below raises its SelectionChanged. The flag makes that handler
        // return early.
        this._isClearingSelection = true;

        // Clear the selection of the left DataGrid.
        this.LeftParameterView.SelectedItems.Clear();

        if (this.DataContext is ParameterTableCompareViewModel vm)
        {
            // A selection may come from one grid only. Switching sides drops the items chosen in
            // the other grid first.
            if (vm.CopyDirection is BelsaBex.Ots.Parameters.Compare.CopyDirection.Left)
                vm.SelectedItems.Clear();

            // the update must be made beforehand to trigger the correct property change event, else it
            // will be triggered after the item has finished updating in the list
            vm.CopyDirection = BelsaBex.Ots.Parameters.Compare.CopyDirection.Right;

            // The event args carry only the change. The view model's list is updated by delta, not
            // rebuilt.
            UpdateSelectedItems(e, vm);
        }
        this._isClearingSelection = false;
    }

    /// <summary>
    /// Updates the selected items of the view model.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    /// <param name="vm">The view model.</param>
    private static void UpdateSelectedItems(SelectionChangedEventArgs e, ParameterTableCompareViewModel vm)
    {
        // Adds are applied before removes, both filtered to comparison rows.
        foreach (object item in e.AddedItems)
        {
            if (item is BelsaBex.Ots.Parameters.Compare.ParameterComparison parameter)
                vm.SelectedItems.Add(parameter);
        }

        foreach (object item in e.RemovedItems)
        {
            if (item is BelsaBex.Ots.Parameters.Compare.ParameterComparison parameter)
                vm.SelectedItems.Remove(parameter);
        }
    }

    /// <summary>
    /// Called when the selection of the left DataGrid changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void LeftParameterView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Prevent recursion from flooding the view model.
        if (this._isClearingSelection)
        {
            return;
        }
        // Same guard as the right handler. Clearing the right grid must not re-enter and clear the
        // view model.
        this._isClearingSelection = true;

        // Clear the selection of the right DataGrid.
        this.RightParameterView.SelectedItems.Clear();

        if (this.DataContext is ParameterTableCompareViewModel vm)
        {
            // Switching to the left side discards the items collected from the right grid.
            if (vm.CopyDirection is BelsaBex.Ots.Parameters.Compare.CopyDirection.Right)
                vm.SelectedItems.Clear();

            vm.CopyDirection = BelsaBex.Ots.Parameters.Compare.CopyDirection.Left;
            UpdateSelectedItems(e, vm);
        }
        this._isClearingSelection = false;
    }
}
