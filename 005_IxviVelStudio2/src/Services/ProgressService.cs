using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Resources.Strings;
using System.Windows;
using System.Windows.Shell;

namespace IxviVelStudio2.Services;

/// <summary>
/// Manages the application's progress and stages, integrated with <see cref="TaskbarItemInfo"/>.
/// </summary>
public partial class ProgressService : ObservableObject, IProgressService
{
    [ObservableProperty]
    private int _current;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StageText))]
    private int _currentStage;

    [ObservableProperty]
    private bool _isFinished;

    [ObservableProperty]
    private bool _isIndeterminate;

    [ObservableProperty]
    private int _max;

    [ObservableProperty]
    private string _message;

    [ObservableProperty]
    private int _min;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StageText))]
    private int _numberOfStages;

    [ObservableProperty]
    private int _percentage;

    [ObservableProperty]
    private bool _showProgress;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StageText))]
    private bool _showStages;

    /// <summary>
    /// Updates the progress from the provided model.
    /// </summary>
    /// <param name="progress"><see cref="ProgressModel"/></param>
    public void UpdateProgress(ProgressModel progress)
    {
        // Runs on the UI thread because the bound properties and the TaskbarItemInfo belong to it.
        // Invoke blocks the caller until the update is done.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // This helper dispatches again. Invoke from the dispatcher thread runs the delegate
            // directly, so the nesting does not deadlock.
            UpdateProgressExceptStages(progress);

            // Stage values are set after the numbers. Each setter also raises a change for
            // StageText.
            NumberOfStages = progress.NumberOfStages;
            CurrentStage = progress.CurrentStage;
        });
    }

    /// <summary>
    /// Updates all properties except for the stage-related properties
    /// </summary>
    /// <param name="progress">The <see cref="ProgressModel"/></param>
    public void UpdateProgressExceptStages(ProgressModel progress)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            Min = progress.Minimum;
            Max = progress.Maximum;
            Current = progress.Current;
            Percentage = progress.Percentage;
            IsFinished = progress.IsFinished;
            IsIndeterminate = progress.IsIndeterminate;

            // Update Taskbar
            if (TaskBarInfo != null)
            {
                // The taskbar only shows a moving bar while indeterminate. Otherwise it shows the
                // fill given by ProgressValue.
                TaskBarInfo.ProgressState = IsIndeterminate ? TaskbarItemProgressState.Indeterminate : TaskbarItemProgressState.Normal;
                // ProgressValue takes a fraction from 0 to 1, so 45 percent becomes 0.45. Dividing
                // by 100.0 avoids integer division, which would give 0.
                TaskBarInfo.ProgressValue = Percentage / 100.0;
            }
        });
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Goes through the normal update path, which sets the taskbar state. The later None
            // assignment must stay after this call or the bar would reappear.
            UpdateProgress(new ProgressModel());
            ShowProgress = false;
            ShowStages = false;
            Message = string.Empty;
            if (TaskBarInfo != null)
                TaskBarInfo.ProgressState = TaskbarItemProgressState.None;
        });
    }

    /// <summary>
    /// Gets the Stage text to be displayed in the label. Is based on the current and number of stages
    /// </summary>
    public string StageText => string.Format(AppStrings.FirmwareStageReport, CurrentStage, NumberOfStages);

    /// <summary>
    /// Gets or sets the taskbar UI item
    /// </summary>
    public TaskbarItemInfo TaskBarInfo { get; set; }
}
