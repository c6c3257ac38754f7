/*
 * Keeps a bounded zoom factor for a custom layout and pushes each change to the layout as a
 * uniform ScaleTransform. Step zooms divide or multiply by 0.9, and the fit modes derive the
 * factor from the layout's visible size and canvas size.
 */
using System;
using System.Windows.Media;
using BelsaBex.Ots.BlockDiagram;
using BelsaBex.Ots.CustomLayout;

namespace IxviVelStudio2.CustomLayout;

public class ZoomHandler : IZoomHandler
{
    private readonly ICustomLayout _layout;
    private const double ZoomScale = 0.9;
    private const double MinZoomFactor = 0.3;
    private const double MaxZoomFactor = 3;

    private double _zoomFactor = 1;

    public ZoomHandler(ICustomLayout layout)
    {
        _layout = layout;
    }

    public void ZoomIn()
    {
        // This is the inverse of ZoomOut: from 1, one step in gives about 1.111, and one step out
        // returns to 1 unless clamping intervened.
        ZoomFactor /= ZoomScale;
    }

    public void ZoomOut()
    {
        ZoomFactor *= ZoomScale;
    }

    public void SizeToFit()
    {
        SetZoom(ZoomTo.SizeToFit);
    }

    public void SizeToWidth()
    {
        SetZoom(ZoomTo.SizeToFitWidth);
    }

    public void SizeToHeight()
    {
        SetZoom(ZoomTo.SizeToFitHeight);
    }

    private void SetZoom(ZoomTo zoomTo)
    {
        const double offset = 60; 
        // A 60-unit margin is added to the canvas size. For example, 900 visible height after
        // HeightOffset and an 840 canvas give 900/900 = 1.
        var scaleY = (_layout.ActualHeight - _layout.HeightOffset) / (_layout.CanvasHeight + offset);
        var scaleX = _layout.ActualWidth / (_layout.CanvasWidth + offset);

        ZoomFactor = zoomTo switch
        {
            ZoomTo.SizeToFit => Math.Min(scaleY, scaleX),
            ZoomTo.SizeToFitWidth => scaleX,
            ZoomTo.SizeToFitHeight => scaleY,
            _ => 1,
        };
    }

    public double ZoomFactor
    {
        get => _zoomFactor;
        private set
        {
            // Every assignment is clamped to 0.3–3; for example, ZoomIn from 2.9 gives about 3.22,
            // which is stored as 3.
            if (value < MinZoomFactor)
            {
                _zoomFactor = MinZoomFactor;
            }
            else if (value > MaxZoomFactor)
            {
                _zoomFactor = MaxZoomFactor;
            }
            else
            {
                _zoomFactor = value;
            }

            _layout.BackgroundTransform = new ScaleTransform(ZoomFactor, ZoomFactor);
        }
    }

    public void ResetZoomFactor()
    {
        ZoomFactor = 1;
    }
}
