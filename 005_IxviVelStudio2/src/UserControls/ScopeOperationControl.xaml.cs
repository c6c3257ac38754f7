/*
 * Code-behind that loads the control's markup and enables its MainGrid only while the CanEdit
 * dependency property is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace IxviVelStudio2.UserControls
{
    /// <summary>
    /// Displays the operation (continuous or single shot) a scope measurement is using.
    /// </summary>
    public partial class ScopeOperationControl : UserControl, IComponentConnector
    {
        public ScopeOperationControl()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to false, and the callback runs only on a change, so MainGrid keeps its initial
        /// IsEnabled until CanEdit first changes.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register(
            nameof(CanEdit),
            typeof(bool), 
            typeof(ScopeOperationControl),
            new PropertyMetadata(false, CanEditPropertyChangedCallback));

        #endregion

        #region Event Handlers

        private static void CanEditPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ScopeOperationControl control)
            {
                return;
            }
            
            // The cast through bool? maps anything other than true, including null, to disabled.
            control.MainGrid.IsEnabled = e.NewValue as bool? == true;
        }

        #endregion

        #region Properties

        public bool CanEdit
        {
            get => (bool)GetValue(CanEditProperty);
            set => SetValue(CanEditProperty, value);
        }

        #endregion
    }
}
