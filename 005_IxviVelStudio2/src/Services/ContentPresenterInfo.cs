/*
 * Holds a settable ContentPresenter reference behind the IContentPresenter interface.
 */
using System.Windows;

namespace IxviVelStudio2.Services
{
    using System.Windows.Controls;

    public class ContentPresenterInfo : IContentPresenter
    {
        /// <inheritdoc />
        public ContentPresenter Presenter { get; set; }
    }
}
