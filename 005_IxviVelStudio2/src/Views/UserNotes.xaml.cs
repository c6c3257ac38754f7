/*
 * Rich text note editor with a toolbar: the font family and size combo boxes and the bold, italic
 * and underline toggles follow the current selection and push changes back to it. When DataContext
 * becomes a UserNotesViewModel, the editor shows that view model's Document and the view model
 * gets a callback that swaps in an empty one. Ctrl plus mouse wheel zoom is handed to the view
 * model's ZoomHelper.
 */
using IxviVelStudio2.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace IxviVelStudio2.Views
{
    /// <summary>
    /// Interaction logic for UserNotes.xaml
    /// </summary>
    public partial class UserNotes : UserControl
    {
        public UserNotes()
        {
            this.InitializeComponent();

            // Setting up combo lists for font changes
            cmbFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);
            // Fixed presets; other sizes typed into the combo text still apply through
            // cmbFontSize_TextChanged when they parse.
            cmbFontSize.ItemsSource = new List<double>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

            // Start both combos on the editor's own font so they match before the first selection
            // change.
            cmbFontFamily.SelectedItem = rtbEditor.FontFamily;
            cmbFontSize.SelectedItem = rtbEditor.FontSize; ;

            DataContextChanged += UserNotes_DataContextChanged;
        }

        private void UserNotes_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is UserNotesViewModel vm)
            {
                rtbEditor.Document = vm.Document;
                // A FlowDocument can be hosted by only one RichTextBox, so giving the editor an
                // empty one frees vm.Document for use elsewhere.
                vm.DecoupleDocument = () =>
                    rtbEditor.Document = new System.Windows.Documents.FlowDocument();
            }
        }

        /// <summary>
        /// Enter pushes the combo's typed Text into its binding source at once; with no binding on
        /// Text, nothing happens.
        /// </summary>
        private void ComboBox_KeyEnterUpdate(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var tBox = (ComboBox)sender;
                var bindingExpression = tBox.GetBindingExpression(ComboBox.TextProperty);
                bindingExpression?.UpdateSource();
            }
        }

        private void rtbEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // GetPropertyValue returns DependencyProperty.UnsetValue when the selection mixes
            // values, so each toggle is checked only when all of the selected text has that value.
            object temp = rtbEditor.Selection.GetPropertyValue(FontWeightProperty);
            if (temp != null)
            {
                btnBold.IsChecked = (temp != DependencyProperty.UnsetValue) && temp.Equals(FontWeights.Bold);
            }

            temp = rtbEditor.Selection.GetPropertyValue(FontStyleProperty);
            if (temp != null)
            {
                btnItalic.IsChecked = temp != DependencyProperty.UnsetValue && temp.Equals(FontStyles.Italic);
            }

            temp = rtbEditor.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (temp != null)
            {
                btnUnderline.IsChecked = temp != DependencyProperty.UnsetValue && temp.Equals(TextDecorations.Underline);
            }

            temp = rtbEditor.Selection.GetPropertyValue(FontFamilyProperty);
            if (temp != null)
            {
                cmbFontFamily.SelectedItem = temp;
            }

            temp = rtbEditor.Selection.GetPropertyValue(FontSizeProperty);
            if (temp != null)
            {
                // Setting Text raises cmbFontSize_TextChanged, which reapplies this size; for
                // mixed sizes the text of UnsetValue does not parse, so nothing is applied.
                cmbFontSize.Text = temp.ToString();
            }
        }

        /// <summary>
        /// Setting SelectedItem from rtbEditor_SelectionChanged also lands here and reapplies the
        /// selection's own family.
        /// </summary>
        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbFontFamily.SelectedItem != null)
                rtbEditor.Selection.ApplyPropertyValue(FontFamilyProperty, cmbFontFamily.SelectedItem);
        }

        /// <summary>
        /// Runs on every edit, so typing 14 applies 1 and then 14 to the selection.
        /// </summary>
        private void cmbFontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (double.TryParse(cmbFontSize.Text, out double size))
                rtbEditor.Selection.ApplyPropertyValue(FontSizeProperty, size);
        }

        /// <summary>
        /// Delegated only when DataContext is a UserNotesViewModel; ZoomHelper itself ignores wheel
        /// turns without Ctrl.
        /// </summary>
        private void rtbEditor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (DataContext is UserNotesViewModel vm)
            {
                vm.ZoomHelper.HandleMouseWheel(e, rtbEditor);
            }
        }
    }
}
