/*
 * Hosts the application log as a dockable tool: a rich text box whose page width tracks the
 * control's width and which scrolls to the end on every text change. A menu item clears its
 * content. The ITool members report nothing to save, nothing to tidy and an offline tool, and
 * closing asks the dock layout manager to remove it.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.ViewModels;
using Serilog;
using Serilog.Events;

namespace IxviVelStudio2.Views;

/// <summary>
/// Interaction logic for LogView.xaml
/// </summary>
public partial class LogView : UserControl, ITool
{
    public int TextBoxMaxAllowedLines { get; set; } = 500;

    public LogView()
    {
        InitializeComponent();

        // Called once with a null argument, which the handler never reads, so the width is applied
        // before any resize event.
        OnSizeChanged(this, null);
        //to make the block of text fit in the width
        SizeChanged += OnSizeChanged;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only widths above 20 are applied, keeping PageWidth positive; an ActualWidth of 300
        // gives a page width of 280.
        if (this.ActualWidth > 20)
        {
            MyRichTextBox.Document.PageWidth = this.ActualWidth - 20;
        }
    }

    #region ITool

    public static string LogId => "ApplicationLog";

    public string Title => AppStrings.AppLog;

    public string Id => LogId;

    public Task<SaveResult> SaveWorkAsync() => Task.FromResult(SaveResult.NothingToSave);

    public void TidyUp()
    {
        // No-Op in the application log
    }

    private RelayCommand? _closeCommand;

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new RelayCommand(this.Close);

    private void Close()
    {
        this.TidyUp();
        AppHost.Instance.GetRequiredService<IDockLayoutManager>().Close(this);
    }

    public ToolLocation DefaultLocation => ToolLocation.Bottom;

    public OnlineMode OnlineMode => OnlineMode.Offline;

    public bool IsOnline => false;


    #endregion

    private void MyRichTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        MyScroller.ScrollToEnd();
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        MyRichTextBox.Document.Blocks.Clear();
    }
}
