using System.Windows.Media;

namespace IxviVelStudio2.CustomLayout;

/// <summary>
/// What you can get and set to <see cref="ICustomLayoutView"/>.
/// </summary>
public interface ICustomLayout
{
    /// <summary>
    /// Gets the width in whatever <see cref="System.Windows.UIElement.RenderSize"/> is.
    ///<remarks>Basically it's pixels.</remarks>
    /// </summary>
    /// <value>The width of the actual.</value>
    double ActualWidth { get ; }

    /// <summary>
    /// Measured in the same units as ActualWidth.
    /// </summary>
    double ActualHeight { get ; }

    /// <summary>
    /// Gets the canvas width in actual pixels, and it is aligned to <see cref="Drive.Manipulator.ImageWidth"/> (on the box).
    /// </summary>
    /// <value>The width of the canvas.</value>
    double CanvasWidth { get ; }

    /// <summary>
    /// Measured in the same units as CanvasWidth.
    /// </summary>
    double CanvasHeight { get ; }

    double HeightOffset { get ; }

    /// <summary>
    /// Settable so the background can be scaled or moved to follow layout changes.
    /// </summary>
    Transform BackgroundTransform { get ; set ; }
}
