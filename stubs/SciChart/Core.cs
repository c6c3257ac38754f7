// Stand-in for SciChart's core helpers (SciChart.Core, .Extensions, .Utility), its engine switches (SciChart.Charting) and namespaces the program only imports.
using System.Globalization;
using System.Windows.Media;

namespace SciChart.Core
{
    public enum ExportType
    {
        Png,
        Bmp
    }
}

namespace SciChart.Core.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>The value as a double; times and dates give their ticks.</summary>
        public static double ToDouble(this IComparable comparable) => comparable switch
        {
            TimeSpan timeSpan => timeSpan.Ticks,
            DateTime dateTime => dateTime.Ticks,
            _ => Convert.ToDouble(comparable, CultureInfo.InvariantCulture)
        };
    }

    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable) => !enumerable.Any();
    }
}

namespace SciChart.Core.Utility
{
    public interface ISciChartLoggerFacade
    {
        void Log(string formatString, params object[] args);
    }

    /// <summary>Passes the chart's log lines to the logger the program sets.</summary>
    public class SciChartDebugLogger
    {
        private ISciChartLoggerFacade? _logger;

        public static SciChartDebugLogger Instance { get; } = new();

        public void SetLogger(ISciChartLoggerFacade logger) => _logger = logger;

        public void WriteLine(string formatString, params object[] args) => _logger?.Log(formatString, args);
    }
}

namespace SciChart.Core.Framework
{
    /// <summary>Only named by a using line in the program.</summary>
    internal static class FrameworkNamespace;
}

namespace SciChart.Charting.Services
{
    /// <summary>Only named by a using line in the program.</summary>
    internal static class ServicesNamespace;
}

namespace SciChart.Drawing.VisualXcceleratorRasterizer
{
    public static class ColorExtensions
    {
        /// <summary>The colour packed as 0xAARRGGBB.</summary>
        public static int ToArgb(this Color color) => (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;

        /// <summary>The colour from 0xAARRGGBB.</summary>
        public static Color ToColor(this int argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace SciChart.Charting
{
    /// <summary>There is no GPU engine here: nothing is blacklisted and nothing is accelerated.</summary>
    public static class VisualXcceleratorEngine
    {
        public static bool IsGpuBlacklisted => false;

        public static bool SupportsHardwareAcceleration => false;
    }

    public enum XyDirection
    {
        None,
        XyDirections
    }
}
