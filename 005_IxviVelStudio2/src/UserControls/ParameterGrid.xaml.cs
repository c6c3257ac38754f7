/*
 * DataGrid of Parameter rows where typing starts an edit, and where each row's read-only flag
 * decides whether it can be edited. BeginningEdit and CellEditEnding bracket every edit. They set
 * and clear the row's IsEditing and cancel edits on read-only rows. The UserDescription column
 * skips those checks and instead raises a flag that makes PreviewKeyDown stand aside.
 * PreviewKeyDown turns a digit, minus or Enter on a row that isn't editing into an edit of the
 * value column, and PreparingCellForEdit then focuses and selects the editor's TextBox. The
 * selection is mirrored into a SelectedItems property for one-way-to-source binding.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BelsaBex.Ots.Parameters;
using IxviVelStudio2.Resources.Strings;
using System.Windows.Markup;
using Parameter = BelsaBex.Ots.Parameters.Parameter;

namespace IxviVelStudio2.UserControls;

public partial class ParameterGrid : DataGrid, IComponentConnector
{
    public ParameterGrid()
    {
        InitializeComponent();
        // Keeps row virtualization on when the rows are grouped.
        VirtualizingPanel.SetIsVirtualizingWhenGrouping(this, true);
    }

    /// <summary>
    /// Written only by OnSelectionChanged, and its value is the grid's own selection list.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
        nameof(SelectedItems),
        typeof(IList),
        typeof(ParameterGrid),
        new PropertyMetadata());

    public new IList SelectedItems
    {
        get => (IList)GetValue(SelectedItemsProperty);
        // Setting it from code or through a TwoWay binding throws, because its value comes only
        // from the grid's selection.
        set => throw new InvalidOperationException("This property is read-only. To bind to it you must use 'Mode=OneWayToSource'.");
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        // Pushes the base selection into the property after each change so that a bound view model
        // sees it.
        SetValue(SelectedItemsProperty, base.SelectedItems);
    }
    
    /// <summary>
    /// True from BeginningEdit to CellEditEnding of the UserDescription column. While it is set,
    /// PreviewKeyDown ignores keys so typing in the description doesn't jump to the value column.
    /// </summary>
    private bool _isEditingUserDescription;

    private void ParameterDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.Row.DataContext is not Parameter row)
            return;

        // user description is always editable, and always bypasses normal editability flags
        if (IsUserDescriptionEdit(e.Column))
        {
            _isEditingUserDescription = false;
            return;
        }

        if (row.IsReadOnly)
        {
            e.Cancel = true;
            return;
        }

        row.IsEditing = false;
    }

    private void ParameterDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_isEditingUserDescription)
            return;

        var isNumeric = IsNumber(e);
        var isEnter = e.Key == Key.Enter;
        if (sender is not DataGrid grid)
            return;

        if (!isNumeric && !isEnter)
            return;

        if (grid.CurrentItem is not Parameter param)
            return;

        if (param.IsEditing)
            return;

        // Find the editable value column by its header
        var col = FindEditableValueColumn(grid);
        if (col is null)
            return;

        // Moving the current cell to the value column of the same row makes BeginEdit open that
        // cell rather than whichever cell had focus.
        grid.CurrentCell = new DataGridCellInfo(grid.CurrentItem, col);
        grid.BeginEdit();

        // only swallow the event if it was an Enter key
        e.Handled = !isNumeric;
    }

    private static DataGridColumn? FindEditableValueColumn(DataGrid dg)
    {
        DataGridColumn? result = null;

        // The first editable column whose string header matches the localized value header,
        // compared case-insensitively, wins. Null is returned when none matches.
        IEnumerable<DataGridColumn>? editableColumns = 
            dg.Columns.Where(static c => !c.IsReadOnly);

        foreach (DataGridColumn? col in editableColumns)
        {
            if (col.Header is string header &&
                string.Equals(header, AppStrings.Column_Value, StringComparison.OrdinalIgnoreCase))
            {
                result = col;
                break;
            }
        }

        return result;
    }


    private static bool IsNumber (KeyEventArgs e)
    {
        // Accepts top-row and keypad digits plus both minus keys. The and patterns bind tighter
        // than or, so the two digit ranges stay intact.
        return  e.Key is >= Key.D0 and <= Key.D9 or Key.Subtract or Key.OemMinus or >= Key.NumPad0 and <= Key.NumPad9;
    }

    private void ParameterDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
    {
        var textBox = MyVisualTreeHelper.FindVisualChild<TextBox>(e.EditingElement);
        textBox?.Focus();
        textBox?.SelectAll();
    }

    // allow editing
    private void ParameterDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        // get source
        if (e.Row.DataContext is not Parameter row) 
            return;
    
        // check if user description edit
        if (IsUserDescriptionEdit(e.Column))
        {
            _isEditingUserDescription = true;
            return;
        }
    
        // prohibit control if readonly
        if (row.IsReadOnly)
        {
            e.Cancel = true;
            return;
        }
    
        // allow control
        row.IsEditing = true;
    }

    private static bool IsUserDescriptionEdit(DataGridColumn c)
    {
        var isRawEdit = false;
        
        if (c is DataGridTextColumn textCol)
        {
            if (textCol.Binding is Binding b)
            {
                // True only for a text column whose Binding path is exactly UserDescription; any
                // other column type or binding kind gives false.
                isRawEdit =  (b.Path.Path == nameof(Parameter.UserDescription));
            }
        }

        return isRawEdit;
    }
}
