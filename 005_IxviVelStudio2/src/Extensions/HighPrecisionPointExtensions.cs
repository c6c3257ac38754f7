/*
 * Converts a block-diagram HighPrecisionPoint into a WPF Point by copying X and Y.
 */
using System.Windows;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace IxviVelStudio2.Extensions;

public static class HighPrecisionPointExtensions
{
    
    public static Point GetPoint(this HighPrecisionPoint p) => new Point(p.X, p.Y);
}
