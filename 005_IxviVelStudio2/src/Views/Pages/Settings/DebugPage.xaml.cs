/*
 * Page code-behind whose constructor sets the injected view model as DataContext, stores it in
 * ViewModel, then builds the markup.
 */
using IxviVelStudio2.ViewModels.Pages.Settings;
using Wpf.Ui.Abstractions.Controls;

namespace IxviVelStudio2.Views.Pages.Settings
{
    /// <summary>
    /// DebugPage.xaml 的交互逻辑。
    /// </summary>
    public partial class DebugPage : INavigableView<DebugViewModel>
    {
        public DebugViewModel ViewModel
        {
            get;
        }

        public DebugPage(DebugViewModel vm)
        {
            DataContext = vm;

            ViewModel = vm;

            InitializeComponent();
        }
    }
}
