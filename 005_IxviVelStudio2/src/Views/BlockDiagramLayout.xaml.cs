using System.Windows.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// The block-diagram editor tab: the block library beside the diagram system, both bound to a
/// BlockDiagramLayoutViewModel.
/// </summary>
public partial class BlockDiagramLayout : UserControl
{
    public BlockDiagramLayout()
    {
        InitializeComponent();
    }
}
