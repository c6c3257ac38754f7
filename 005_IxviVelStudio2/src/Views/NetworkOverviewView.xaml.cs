/*
 * Code-behind that only loads the XAML-defined network overview content.
 */
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Controls;
namespace IxviVelStudio2.Views;

/// <summary>
/// Interaction logic for NetworkOverviewView.xaml
/// </summary>
public partial class NetworkOverviewView : UserControl
{
    public NetworkOverviewView()
    {
        InitializeComponent();
    }
}
