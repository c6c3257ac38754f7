/*
 * Dialog for naming a preset. The primary button is ignored while the name box is empty, and other
 * buttons behave normally.
 */
using Wpf.Ui.Controls;

namespace IxviVelStudio2.Windows;

public partial class PresetNameDialog : ContentDialog
{
    public PresetNameDialog(System.Windows.Controls.ContentPresenter contentPresenter) : base(contentPresenter)
    {
        InitializeComponent();
    }
    
    protected override void OnButtonClick(ContentDialogButton button)
    {
        if(button == ContentDialogButton.Primary && string.IsNullOrEmpty(NameTextBox.Text))
            return;
        
        base.OnButtonClick(button);
    }
}
