/*
 * Code-behind that hands this dashboard's layout canvas to its DashboardViewModel once the control
 * has loaded, so the DataContext is available.
 */
using System.Windows;
using System.Windows.Controls;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Views;
/// <summary>
/// Interaction logic for DashboardView.xaml
/// </summary>
public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        this.InitializeComponent();

        this.Loaded += this.OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Any other DataContext leaves the canvas unattached.
        if (this.DataContext is DashboardViewModel model)
        {
            model.Attach(this.LayoutCanvas);
        }
    }
}
