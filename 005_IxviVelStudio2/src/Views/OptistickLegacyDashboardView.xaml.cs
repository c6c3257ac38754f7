/*
 * Routes drops on three dashboard cards to the view model, tagging each with its card's drive
 * type: pedal, eco or performance. Each handler passes the dragged text, or null when no string
 * data is present, to SetDragData. Nothing is passed when the DataContext is not the dashboard
 * view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using BelsaBex.Communications.Enums;
using IxviVelStudio2.ViewModels;
using System.Windows;
using System.Windows.Controls;
using BelsaBex.Communications;
using BelsaBex.Collections;


// <summary>
// Interaction logic for OptistickLegacyDashboardView.xaml
// </summary>
namespace IxviVelStudio2.Views;

public partial class OptistickLegacyDashboardView : UserControl
{
    public OptistickLegacyDashboardView()
    {
        InitializeComponent();
    }

    private void ECard_Drop(object sender, DragEventArgs e)
    {
        // Marked handled before the type check, so the drop stops here even with no matching view
        // model.
        e.Handled = true;

        if (DataContext is OptistickLegacyDashboardViewModel viewModel)
            viewModel.SetDragData(OptiDriveType.PedalDrive, e.Data.GetData(DataFormats.StringFormat)?.ToString());
    }

    private void EcoCard_Drop(object sender, DragEventArgs e)
    {
        e.Handled = true;

        if (DataContext is OptistickLegacyDashboardViewModel viewModel)
            viewModel.SetDragData(OptiDriveType.EcoDrive, e.Data.GetData(DataFormats.StringFormat)?.ToString());
    }

    private void PCard_Drop(object sender, DragEventArgs e)
    {
        e.Handled = true;

        if (DataContext is OptistickLegacyDashboardViewModel viewModel)
            viewModel.SetDragData(OptiDriveType.PerformanceDrive, e.Data.GetData(DataFormats.StringFormat)?.ToString());
    }
}
