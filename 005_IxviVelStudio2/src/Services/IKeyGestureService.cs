/*
 * Supplies one KeyGesture each for search, go-to, online toggle, full screen and help.
 */
using System.Windows.Input;

namespace IxviVelStudio2.Services;

public interface IKeyGestureService
{
    KeyGesture Search { get ; }

    KeyGesture GoTo { get ; }

    KeyGesture ToggleOnline { get ; }

    KeyGesture ToggleFullScreen { get ; }

    KeyGesture AppHelp { get ; }
}
