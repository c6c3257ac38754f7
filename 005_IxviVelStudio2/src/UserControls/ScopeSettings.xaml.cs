using System.Windows.Controls;
using ComponentConnector = System.Windows.Markup.IComponentConnector;

namespace IxviVelStudio2.UserControls
{
    public partial class ScopeSettings : UserControl, ComponentConnector
    {
        /// <summary>
        /// Scope settings view; it only loads its XAML.
        /// </summary>
        public ScopeSettings()
        {
            InitializeComponent();
        }
    }
}
