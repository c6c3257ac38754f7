/*
 * Supplies fixed shortcuts: Ctrl+F search, Ctrl+G go-to, F2 online toggle, F11 full screen and F1
 * help, each access creating a new KeyGesture.
 */
using System.Windows.Input;

namespace IxviVelStudio2.Services
{
    internal class KeyGestureService : IKeyGestureService
    {
        public KeyGesture Search => new (Key.F, ModifierKeys.Control);
        public KeyGesture GoTo => new (Key.G, ModifierKeys.Control);
        public KeyGesture ToggleOnline => new (Key.F2);
        public KeyGesture ToggleFullScreen => new (Key.F11);
        public KeyGesture AppHelp => new (Key.F1);
    }
}
