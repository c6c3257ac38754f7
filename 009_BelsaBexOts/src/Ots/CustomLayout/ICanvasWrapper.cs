using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// The surface a layout's controls are placed on; the program supplies it.
    /// </summary>
    public interface ICanvasWrapper
    {
        /// <summary>
        /// Takes the program's canvas as an object, so that callers need no view types.
        /// </summary>
        void AttachCanvas(object canvas);

        void Clear();

        void Add(ILayoutViewControl control);

        void SetPosition(ILayoutViewControl control, int x, int y);

        void SetX(ILayoutViewControl control, int x);

        void SetY(ILayoutViewControl control, int y);

        /// <summary>
        /// Disposes of the controls on the canvas and removes them.
        /// </summary>
        void DisposeOfChildren();

        void SetCanvasSize(StorableLayout layout);
    }
}
