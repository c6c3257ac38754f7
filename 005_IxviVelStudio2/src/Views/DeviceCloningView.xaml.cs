using System.Windows.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// Interaction logic for DeviceCloningView.xaml
/// </summary>
public partial class DeviceCloningView : UserControl
{
    public DeviceCloningView()
    {
        // Code-behind only loads the XAML; the view has no logic of its own.
        this.InitializeComponent();
    }
}
