using System.Windows.Controls;
using ComponentConnector = System.Windows.Markup.IComponentConnector;

namespace IxviVelStudio2.UserControls;

public partial class ScopeChannelView : UserControl, ComponentConnector
{
    /// <summary>
    /// View for one scope channel; it only loads its XAML.
    /// </summary>
    public ScopeChannelView()
    {
        InitializeComponent();
    }
}
