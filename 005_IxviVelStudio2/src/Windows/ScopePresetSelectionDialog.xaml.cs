using System.Windows.Controls;
using IxviVelStudio2.ViewModels;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.Windows;
/// <summary>
/// Logic for the ScopePresetSelectionDialog.xaml
/// </summary>
public partial class ScopePresetSelectionDialog
{
    public ScopePresetSelectionDialog(ContentPresenter contentPresenter, ScopePresetSelectionViewModel vm) : base(contentPresenter)
    {
        DataContext = vm;
        InitializeComponent();
    }

    /// <summary>
    /// Only the primary button is gated; other buttons always close the dialog.
    /// </summary>
    protected override void OnButtonClick(ContentDialogButton button)
    {
        if (button == ContentDialogButton.Primary)
        {
            if (DataContext is ScopePresetSelectionViewModel confirmVm && !confirmVm.CanSelect)
                return; // keep the dialog open while nothing can be selected
        }
        base.OnButtonClick(button);
    }
}
