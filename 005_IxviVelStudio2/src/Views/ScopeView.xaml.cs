using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Scicharts;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Core;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.Views;

/// <summary>
/// A user control that displays an oscilloscope view.
/// </summary>
public partial class ScopeView
{
    private readonly IShareService _shareService;
    /// <summary>
    /// Loaded fires again each time the control re-enters the visual tree. This flag keeps the
    /// wiring to a single run.
    /// </summary>
    private bool _isLoaded;
    private readonly IMessageService _messageService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScopeView"/> class.
    /// </summary>
    public ScopeView()
    {
        this.InitializeComponent();
        // The view is created by XAML without constructor arguments, so its services come from the
        // application host.
        this._messageService = AppHost.Instance.Services.GetRequiredService<IMessageService>();
        this._shareService = AppHost.Instance.Services.GetRequiredService<IShareService>();
        this.Loaded += this.ScopeView_Loaded;
    }

    /// <summary>
    /// Called when the scope view is loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void ScopeView_Loaded(object sender, RoutedEventArgs e)
    {
        if (this._isLoaded)
            return;

        // The flag is set only when the view model is present. A Loaded event that fires before
        // the DataContext is set is retried on the next load.
        if (this.DataContext is ScopeViewModel viewModel)
        {
            viewModel.UpdateToolTips = this.UpdateToolTipBehaviour;
            this._isLoaded = true;
            // Keeps the slice lines and the pre-trigger marker drawn above other chart elements.
            Panel.SetZIndex(this.VerticalSlice1, Int32.MaxValue);
            Panel.SetZIndex(this.VerticalSlice2, Int32.MaxValue);
            Panel.SetZIndex(this.PreTriggerIndicator, Int32.MaxValue);
        }
    }

    /// <summary>
    /// Called when the overview surface is loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void OverviewSurface_Loaded(object sender, RoutedEventArgs e)
    {
        this.OverviewSurface.ZoomExtents();
    }

    /// <summary>
    /// Exports the scope view to a PNG file.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void ExportToPngButton_Click(object sender, RoutedEventArgs e)
    {
        string filePath = this._messageService.ShowSaveDialog(string.Empty, "png", "PNG image", null);
        // An empty path means the dialog returned no file, so nothing is exported.
        if (!string.IsNullOrEmpty(filePath))
            this.sciChart.ExportToFile(filePath, ExportType.Png, false);
    }

    /// <summary>
    /// Copies the scope view to the clipboard.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void Copy_MenuItem_Click(object sender, RoutedEventArgs e)
        => Clipboard.SetImage(this.sciChart.ExportToBitmapSource());

    /// <summary>
    /// Updates the tooltip behaviour of the scope view.
    /// </summary>
    /// <param name="option">The tooltip option.</param>
    private void UpdateToolTipBehaviour(ShowTooltipOptions option)
    {
        // The callback may arrive from a non-UI thread. Invoke runs it synchronously on the UI
        // thread before returning.
        this.Dispatcher.Invoke(() =>
        {
            this.sliceModifier.ShowTooltipOn = option;
            this.sciChart.InvalidateElement();
        });
    }

    /// <summary>
    /// Shares an image of the scope view.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void ShareMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var imageStream = this.sciChart.ExportToStream(ExportType.Bmp, false);
        await this._shareService.ShareImageAsync(imageStream).ConfigureAwait(false);
    }
}
