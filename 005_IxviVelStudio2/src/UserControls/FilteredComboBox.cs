using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Scope;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

#nullable enable

namespace IxviVelStudio2.UserControls
{
    public class FilteredComboBox : ComboBox
    {
        #region [|-  Private fields  -|]

        private readonly DispatcherTimer _KeyUpThrottle;
        private string _currentFilter = string.Empty;
        private string _oldFilter = string.Empty;
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.ComponentModel.ICollectionView, List<Predicate<object>>> _viewFilters =
            new System.Runtime.CompilerServices.ConditionalWeakTable<System.ComponentModel.ICollectionView, List<Predicate<object>>>();

        #endregion

        #region [|-  Properties  -|]

        private TextBox? EditableTextBox => GetTemplateChild("PART_EditableTextBox") as TextBox;

        #endregion

        #region [|-  Construction & de-construction  -|]

        public FilteredComboBox()
        {
            _KeyUpThrottle = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _KeyUpThrottle.Tick += KeyUpThrottleTick;
        }

        #endregion

        #region [|-  Event handler implementation  -|]

        /// <summary>
        /// Applies the typed text as filter once typing has paused and opens the drop down.
        /// </summary>
        /// <param name="sender">
        /// The source of the <see cref="E:KeyUpThrottle.Tick" />-event. The current instance of this combobox.
        /// </param>
        private void KeyUpThrottleTick(object? sender, System.EventArgs e)
        {
            _KeyUpThrottle.Stop();
            var currentText = Text;
            _currentFilter = Text;
            RefreshFilter();
            // Refreshing the view can make the combobox rewrite its text from the selection, so
            // the typed text is put back afterwards.
            Text = currentText;
            if (SelectedIndex != -1)
            {
                // A selection whose text no longer matches what was typed is dropped, and the
                // typed text is restored because clearing the index clears the text too.
                if (Text != this.Items[SelectedIndex]?.ToString())
                {
                    this.SelectedIndex = -1;
                    this.Text = currentText;
                }
            }
            IsDropDownOpen = true;
            if (null != this.EditableTextBox)
            {
                // A caret position past the end puts the caret at the end, so typing continues
                // after the existing text instead of replacing a selection.
                this.EditableTextBox.SelectionStart = int.MaxValue;
            }
        }

        #endregion

        #region [|-  Internal event dispatching  -|]

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (!string.IsNullOrWhiteSpace(_currentFilter))
            {
                ClearFilter();
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (newValue != null)
            {
                var view = CollectionViewSource.GetDefaultView(newValue);
                // The filter is attached to the shared default view, so every control bound to the
                // same collection sees this filter; it is detached from the old source below.
                var filters = _viewFilters.GetValue(view, v =>
                {
                    var list = new List<Predicate<object>>();
                    if (v.Filter != null) list.Add(v.Filter);
                    v.Filter = item => list.TrueForAll(f => f(item));
                    return list;
                });
                filters.Add(FilterItem);
            }
            if (oldValue != null)
            {
                var view = CollectionViewSource.GetDefaultView(oldValue);
                if (view != null && _viewFilters.TryGetValue(view, out var filters))
                {
                    filters.Remove(FilterItem);
                }
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                case Key.Enter:
                    IsDropDownOpen = false;
                    break;
                case Key.Escape:
                    IsDropDownOpen = false;
                    SelectedIndex = -1;
                    Text = _currentFilter;
                    break;
                default:
                    if (e.Key == Key.Down) IsDropDownOpen = true;
                    base.OnPreviewKeyDown(e);
                    break;
            }
            // The text before the key is handled is kept so that OnKeyUp can restart the throttle
            // only when the key actually changed the text.
            _oldFilter = Text;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                case Key.Enter:
                    ClearFilter();
                    break;
                case Key.Up:
                case Key.Down:
                    // Ignore this one
                    break;
                default:
                    if (Text != _oldFilter)
                    {
                        // Stopping before starting restarts the 250 ms interval, so the filter is
                        // applied only once typing pauses for that long.
                        _KeyUpThrottle.Stop();
                        _KeyUpThrottle.Start();
                    }
                    base.OnKeyUp(e);
                    // The filter is recorded right away so that Escape can restore it, while the
                    // view refresh waits for the throttle tick.
                    _currentFilter = Text;
                    break;
            }
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_currentFilter))
            {
                ClearFilter();
            }

            if (SelectedIndex == -1)
            {
                // Leaving the control with nothing selected falls back to the first item; with an
                // empty list this sets index 0 on no items.
                SelectedIndex = 0;
            }

            base.OnPreviewLostKeyboardFocus(e);
        }
        #endregion


        private void RefreshFilter()
        {
            if (ItemsSource == null) return;
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            view.Refresh();
        }

        /// <summary>
        /// Clears the filter
        /// </summary>
        private void ClearFilter()
        {
            _currentFilter = string.Empty;
            RefreshFilter();
        }

        /// <summary>
        /// This method is invoked by the framework when a filter shall be applied to the items of the items source. The current
        /// filter is stored in <see cref="_currentFilter"/>.<br/>
        /// If the filter is an empty string, it returns always true (item is shown).<br/>
        /// If the filter is not empty, the method checks if the item contains the filter and shows it accordingly.
        /// </summary>
        /// <param name="value">The item that shall be checked for filter criteria met or not.</param>
        /// <returns>true, if the item matches the filter, false otherwise.</returns>
        private bool FilterItem(object value)
        {
            if (value is null) return false;
            // A blank or whitespace-only filter shows every item, while null items are always
            // hidden.
            if (string.IsNullOrWhiteSpace(_currentFilter)) return true;

            string? toCheck = value.ToString();

            if (string.IsNullOrEmpty(toCheck)) return false;
            if (toCheck.Contains(_currentFilter, System.StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            if (value is ScopeParameter sp)
            {
                // Special case for a parameter id: the filter is converted to a parameter id.
                var id = Parameter.GetObjectIdFrom(_currentFilter);
                if (id != null && sp.Id == id)
                {
                    return true;
                }
                if (sp.Id != null)
                {
                    // Otherwise the id's text is matched as a case-insensitive substring in the
                    // current culture, like the item text above.
                    return sp.Id.ToString().Contains(_currentFilter, System.StringComparison.CurrentCultureIgnoreCase);
                }
            }

            return false;
        }
    }
}
