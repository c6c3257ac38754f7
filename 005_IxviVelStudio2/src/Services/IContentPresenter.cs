/*
 * Exposes one settable WPF ContentPresenter property.
 */
using System.Windows.Controls;

namespace IxviVelStudio2.Services;

public interface IContentPresenter
{
    ContentPresenter Presenter { get ; set ; }
}
