using System.Windows.Input;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// An action offered in a drive's context menu.
    /// </summary>
    public class ContextAction
    {
        public ICommand Command { get; set; }
        public string DisplayName { get; set; }
        public bool IsVisible { get; set; } = true;
    }
}
