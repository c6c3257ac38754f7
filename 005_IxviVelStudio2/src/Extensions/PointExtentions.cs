/*
 * Converts a WPF Point into a HighPrecisionPoint by copying X and Y.
 */
using System.Windows;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace IxviVelStudio2.Extensions;

public static class PointExtentions
{
    
    
    public static HighPrecisionPoint GetPosition(this Point p) => new HighPrecisionPoint(p.X, p.Y);
}
