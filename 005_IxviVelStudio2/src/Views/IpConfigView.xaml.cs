using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.Views
{
    /// <summary>
    /// Interaction logic for IpConfigView.xaml
    /// </summary>
    public partial class IpConfigView : UserControl
    {
        public IpConfigView()
        {
            // Code-behind only loads the XAML; the view has no logic of its own.
            this.InitializeComponent();
        }
    }
}
