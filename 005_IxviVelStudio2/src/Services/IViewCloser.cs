/*
 * Closes a tab item or a tool through two overloads.
 */
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Services;

public interface IViewCloser
{
    void Close(ITabItem itemToClose);

    void Close(ITool itemToClose);
}
