/*
 * Code-behind for a navigable page whose constructor stores the injected view model, makes it the
 * DataContext for the markup's bindings, then builds the markup.
 */
using IxviVelStudio2.ViewModels.Pages.Settings;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;
using Wpf.Ui.Appearance;

namespace IxviVelStudio2.Views.Pages.Settings
{
    public partial class AccessibilityPage : INavigableView<AccessibilityViewModel>
    {
        public AccessibilityViewModel ViewModel
        {
            get;
        }

        public AccessibilityPage(AccessibilityViewModel vm)
        {
            ViewModel = vm;
            DataContext = vm;

            InitializeComponent();
        }
    }
}
