/*
 * Code-behind for a dialog whose content comes entirely from its XAML.
 */
namespace IxviVelStudio2.Windows;

public partial class FtdiWarningDialog
{
    public FtdiWarningDialog()
    {
        InitializeComponent();
    }
}
