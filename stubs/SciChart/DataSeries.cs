// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): x/y values held in order, with an optional FIFO capacity.
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries;

/// <summary>A series as the surface reads it: how many points, and the ranges they span.</summary>
public interface IDataSeries
{
    int Count { get; }

    IRange? XRange { get; }

    IRange? YRange { get; }
}

public interface IXyDataSeries<TX, TY> : IDataSeries
    where TX : IComparable
    where TY : IComparable
{
    int? FifoCapacity { get; set; }

    IList<TX> XValues { get; }

    IList<TY> YValues { get; }

    IComparable? LatestYValue { get; }

    void Append(TX x, TY y);

    void Append(IEnumerable<TX> x, IEnumerable<TY> y);
}

/// <summary>
/// Appends keep the x values ascending unless unsorted data is accepted; with a FIFO capacity the
/// oldest points are dropped once it is exceeded. Appends and reads may come from any thread.
/// </summary>
public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>
    where TX : IComparable
    where TY : IComparable
{
    private readonly List<TX> _x = [];
    private readonly List<TY> _y = [];
    private int? _fifoCapacity;

    public string? SeriesName { get; set; }

    public bool AcceptsUnsortedData { get; set; }

    public object? Tag { get; set; }

    public UserDefinedDistributionCalculator<TX, TY>? DataDistributionCalculator { get; set; }

    public int Count
    {
        get { lock (_x) return _x.Count; }
    }

    public int? FifoCapacity
    {
        get => _fifoCapacity;
        set
        {
            lock (_x)
            {
                _fifoCapacity = value;
                TrimToCapacity();
            }
        }
    }

    public IList<TX> XValues
    {
        get { lock (_x) return _x.ToArray(); }
    }

    public IList<TY> YValues
    {
        get { lock (_x) return _y.ToArray(); }
    }

    public IComparable? LatestYValue
    {
        get { lock (_x) return _y.Count > 0 ? _y[^1] : null; }
    }

    public IRange? XRange
    {
        get { lock (_x) return _x.Count > 0 ? Ranges.Create(_x.Min()!, _x.Max()!) : null; }
    }

    public IRange? YRange
    {
        get { lock (_x) return _y.Count > 0 ? Ranges.Create(_y.Min()!, _y.Max()!) : null; }
    }

    public void Append(TX x, TY y) => Append([x], [y]);

    public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
    {
        lock (_x)
        {
            using var ys = y.GetEnumerator();
            foreach (var xValue in x)
            {
                if (!ys.MoveNext())
                    throw new ArgumentException("There are fewer y values than x values.", nameof(y));
                if (!AcceptsUnsortedData && _x.Count > 0 && xValue.CompareTo(_x[^1]) < 0)
                    throw new InvalidOperationException($"Data appended to {SeriesName} is not sorted ascending in x; set AcceptsUnsortedData to allow it.");
                _x.Add(xValue);
                _y.Add(ys.Current);
            }

            TrimToCapacity();
        }
    }

    private void TrimToCapacity()
    {
        if (_fifoCapacity is not { } capacity || _x.Count <= capacity) return;
        var excess = _x.Count - capacity;
        _x.RemoveRange(0, excess);
        _y.RemoveRange(0, excess);
    }
}
