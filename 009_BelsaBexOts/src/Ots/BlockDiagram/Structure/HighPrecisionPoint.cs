namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// A point on a diagram in device-independent units.
    /// </summary>
    public struct HighPrecisionPoint
    {
        public HighPrecisionPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
