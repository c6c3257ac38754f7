using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// Builds the view control of a layout item; the program supplies it.
    /// </summary>
    public interface IControlFactory
    {
        /// <summary>
        /// The folder the layout's images are read from.
        /// </summary>
        string ImagePath { get; set; }

        /// <summary>
        /// Null for an item that is not shown, e.g. a parameter the drive does not have.
        /// </summary>
        ILayoutViewControl GetControl(BaseItem item);
    }
}
