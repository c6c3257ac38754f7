/*
 * Passes a bound Module to the view model and keeps its apply button in step with the validation
 * errors on screen. Setting SelectedModule fires the callback, which writes the module, or null
 * for any non-Module value, to ModifiedModule. Validation add and remove events move a counter.
 * The DataContext must already be a ModuleViewModel, because the ViewModel accessor throws
 * otherwise.
 */
using FieldBus.Modules;
using IxviVelStudio2.Services;
using IxviVelStudio2.ViewModels;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using Serilog;

namespace IxviVelStudio2.Views;
/// <summary>
/// Interaction logic for ModuleView.xaml
/// </summary>
public partial class ModuleView : UserControl
{
    /// <summary>
    /// Running count of validation errors shown in the view, starting at zero.
    /// </summary>
    private int _noOfErrorsOnScreen;
    public static readonly DependencyProperty SelectedModuleProperty =
        DependencyProperty.Register(
            "SelectedModule",
            typeof(Module),
            typeof(ModuleView),
            new PropertyMetadata(null, PropertyChangedCallback)
        );

    public ModuleView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Throws InvalidOperationException when DataContext is missing or of another type.
    /// </summary>
    private ModuleViewModel ViewModel => DataContext as ModuleViewModel ?? throw new InvalidOperationException();

    public Module? SelectedModule
    {
        get => GetValue(SelectedModuleProperty) as Module;
        set => SetValue(SelectedModuleProperty, value);
    }

    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ModuleView view)
        {
            view.OnEventIdChanged(e);
        }
    }

    protected virtual void OnEventIdChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is Module newModule)
        {
            ViewModel.ModifiedModule = newModule;
        }
        else
        {
            ViewModel.ModifiedModule = null;
        }
    }

    private void Validation_OnError(object sender, ValidationErrorEventArgs e)
    {
        if (e.Action == ValidationErrorEventAction.Added)
        {
            _noOfErrorsOnScreen++;
        }
        else
        {
            _noOfErrorsOnScreen--;
        }

        // Example: two errors added and one removed leave 1, so apply stays disabled. At 0 it is
        // enabled again.
        ViewModel.ApplyButtonEnabled = _noOfErrorsOnScreen > 0 ? false : true;
    }
}
