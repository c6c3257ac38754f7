namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// Zooms a layout's canvas; the program supplies it.
    /// </summary>
    public interface IZoomHandler
    {
        void ZoomIn();

        void ZoomOut();

        void SizeToFit();

        void SizeToWidth();

        void SizeToHeight();

        double ZoomFactor { get; }

        void ResetZoomFactor();
    }
}
