using System;
using BelsaBex.Ots.Extensions;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace IxviVelStudio2.Scicharts;

/// <summary>
/// Custom Axis label for showing the time in minutes and seconds
/// </summary>
public class CustomTimeSpanLabelProvider : LabelProviderBase
{
    public override string FormatLabel(IComparable dataValue)
    {
        // Tick labels and cursor labels share one format, so cursor readouts match the axis.
        return CreateLabelValue(dataValue);
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
        return CreateLabelValue(dataValue);
    }

    /// <summary>
    /// Creates the string to be shown in the label
    /// </summary>
    /// <param name="dataValue">
    /// <see cref="IComparable"/> dataValue
    /// </param>
    /// <returns>
    /// <remarks>
    /// If dataValue is <see cref="TimeSpan"/>, the <see cref="TimeSpanExtension.GetTimeString"/>
    /// is called for the right format. Otherwise, it returns the dataValue string.
    /// </remarks>
    /// </returns>
    private static string CreateLabelValue(IComparable dataValue)
    {
        // Values that are not a TimeSpan use ToString. A null value gives an empty string.
        return dataValue switch
        {
            TimeSpan timeSpanValue => timeSpanValue.GetTimeString(),
            _ => dataValue?.ToString() ?? string.Empty
        };
    }
}
