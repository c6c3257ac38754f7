using System.Windows.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// Interaction logic for EthernetModuleDashboard.xaml
/// </summary>
public partial class EthernetModuleDashboard : UserControl
{
    public EthernetModuleDashboard()
    {
        // Code-behind only loads the XAML; the view has no logic of its own.
        this.InitializeComponent();
    }
}
