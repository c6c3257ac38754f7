// Stand-in for SciChart's data model (SciChart.Data.Model, SciChart.Data.Numerics): ranges and the series' distribution hints.
using System.Globalization;

namespace SciChart.Data.Model
{
    /// <summary>A range whose ends can be read and set untyped.</summary>
    public interface IRange
    {
        /// <summary>
        /// This stub's range has only its two ends, while SciChart's IRange also carries members
        /// such as Diff and IsDefined.
        /// </summary>
        IComparable Min { get; set; }

        IComparable Max { get; set; }
    }

    public class DoubleRange(double min, double max) : IRange
    {
        public DoubleRange() : this(0, 0)
        {
        }

        public double Min { get; set; } = min;

        public double Max { get; set; } = max;

        IComparable IRange.Min { get => Min; set => Min = Convert.ToDouble(value, CultureInfo.InvariantCulture); }

        IComparable IRange.Max { get => Max; set => Max = Convert.ToDouble(value, CultureInfo.InvariantCulture); }

        public override string ToString() => $"{Min} .. {Max}";
    }

    public class TimeSpanRange(TimeSpan min, TimeSpan max) : IRange
    {
        public TimeSpanRange() : this(TimeSpan.Zero, TimeSpan.Zero)
        {
        }

        public TimeSpan Min { get; set; } = min;

        public TimeSpan Max { get; set; } = max;

        IComparable IRange.Min { get => Min; set => Min = (TimeSpan)value; }

        IComparable IRange.Max { get => Max; set => Max = (TimeSpan)value; }

        public override string ToString() => $"{Min} .. {Max}";
    }

    /// <summary>Hints about a series' data that the caller states instead of having them measured.</summary>
    public class UserDefinedDistributionCalculator<TX, TY>
    {
        public bool IsEvenlySpaced { get; set; }

        public bool ContainsNaN { get; set; }

        public bool IsSortedAscending { get; set; }

        public double MinXSpacing { get; set; }
    }

    /// <summary>Makes the range type that fits the values' type.</summary>
    internal static class Ranges
    {
        public static IRange Create(IComparable min, IComparable max) => (min, max) switch
        {
            (TimeSpan a, TimeSpan b) => new TimeSpanRange(a, b),
            _ => new DoubleRange(Convert.ToDouble(min, CultureInfo.InvariantCulture), Convert.ToDouble(max, CultureInfo.InvariantCulture))
        };

        public static IRange Copy(IRange range) => Create(range.Min, range.Max);

        public static IRange Union(IRange a, IRange b) =>
            Create(a.Min.CompareTo(b.Min) <= 0 ? a.Min : b.Min, a.Max.CompareTo(b.Max) >= 0 ? a.Max : b.Max);

        public static bool SameValues(IRange? a, IRange? b) =>
            a is not null && b is not null && a.GetType() == b.GetType() && a.Min.CompareTo(b.Min) == 0 && a.Max.CompareTo(b.Max) == 0;
    }
}

namespace SciChart.Data.Numerics
{
    /// <summary>
    /// MinMax is the only mode in this stub, while SciChart's enum also has others, among them None
    /// and Auto.
    /// </summary>
    public enum ResamplingMode
    {
        MinMax
    }
}
