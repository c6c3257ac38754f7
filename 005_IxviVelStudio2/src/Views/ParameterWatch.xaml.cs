using System.Windows.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// A user control for monitoring drive parameters in real-time.
/// </summary>
public partial class ParameterWatch
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterWatch"/> class.
    /// </summary>
    public ParameterWatch()
    {
        this.InitializeComponent();
    }
}
