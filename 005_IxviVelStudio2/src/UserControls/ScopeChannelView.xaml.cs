/*
 * Code-behind that only loads the control's XAML markup.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace IxviVelStudio2.UserControls;

public partial class ScopeChannelView : UserControl, IComponentConnector
{
    public ScopeChannelView()
    {
        InitializeComponent();
    }
}
