/*
 * Parameter-set editor code-behind that adds keyboard and mouse behaviour to its XAML. The
 * constructor binds the app's search key gesture to focusing the search box. Wheel events over the
 * grid go to the view model's zoom helper. Enter in a combo box writes its typed text to the bound
 * source. The control tries to take focus when loaded.
 */
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using Microsoft.Extensions.DependencyInjection;
using MoonSharp.Interpreter.Diagnostics;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.Services;
using IxviVelStudio2.UserControls;
using IxviVelStudio2.ViewModels;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IxviVelStudio2.Views;

/// <summary>
/// Interaction logic for ParameterSetView.xaml
/// </summary>
public partial class ParameterSetView : UserControl
{

    public ParameterSetView()
    {
        InitializeComponent();
        // The search gesture comes from the service, so the shortcut is defined there and not
        // here.
        var keyGestureService = AppHost.Instance.Services.GetRequiredService<IKeyGestureService>();
        this.InputBindings.Add(new KeyBinding(new RelayCommand(
            () => { SearchBox.Focus(); }), keyGestureService.Search));

    }

    private void ParameterDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (this.DataContext is ParameterSetViewModel vm)
        {
            // A tunnelling event, so the zoom helper sees the wheel before the grid's own handling
            // does.
            vm.ZoomHelper.HandleMouseWheel(e, ParameterDataGrid);
        }
    }

    private void ComboBox_KeyEnterUpdate(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ComboBox ComboBoxReference = (ComboBox)sender;
            DependencyProperty TextProperty = ComboBox.TextProperty;
            // Enter writes the Text binding back straight away instead of waiting for its usual
            // trigger. With no binding on Text the expression is null and nothing happens.
            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(ComboBoxReference, TextProperty);
            bindingExpression?.UpdateSource();
        }
    }
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        var userControl = sender as UserControl;
        // Any exception from Focus is swallowed and only written to debug output, so loading goes
        // on.
        try
        {
            userControl?.Focus();
        }
        catch
        {
            System.Diagnostics.Debug.Print("Caught a focus exception, but lets not worry about this.");
        }
    }
}
