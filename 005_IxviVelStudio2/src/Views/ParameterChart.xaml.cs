/*
 * Chart code-behind that copies the SciChart surface to the clipboard as an image or exports it as
 * a PNG file. The message service resolved in the constructor shows the save dialog, and a null or
 * empty file name skips the export.
 */
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using SciChart.Charting.Model.ChartSeries;
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.Views;

public partial class ParameterChart : UserControl
{
    public IMessageService MessageService { get; }

    public ParameterChart()
    {
        InitializeComponent();
        MessageService = AppHost.Instance.Services.GetRequiredService<IMessageService>();
    }
    private void Copy_MenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The chart is rendered to a bitmap at click time, so the copy shows what is currently
        // drawn.
        Clipboard.SetImage(sciChart.ExportToBitmapSource());
    }

    private void ExportToPngButton_Click(object sender, RoutedEventArgs e)
    {
        var fileName = MessageService.ShowSaveDialog(filter: "png", product: "PNG image");
        if (!string.IsNullOrEmpty(fileName))
        {
            sciChart.ExportToFile(fileName, SciChart.Core.ExportType.Png);
        }
    }
}
