using System.Windows.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// Interaction logic for DriveControl.xaml
/// </summary>
public partial class DriveControl : UserControl
{
    public DriveControl()
    {
        // Code-behind only loads the XAML; the view has no logic of its own.
        InitializeComponent();
    }
}
