namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// How a canvas is sized to its view.
    /// </summary>
    public enum ZoomTo
    {
        SizeToFit,
        SizeToFitWidth,
        SizeToFitHeight
    }
}
