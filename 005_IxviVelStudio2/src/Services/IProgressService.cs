/*
 * Progress state for display. It covers the range, the current value and percentage, finished and
 * indeterminate flags, stage count and stage text, a message, and a taskbar item. Values are
 * updated from a ProgressModel.
 */
using BelsaBex.Communications;
using System.Windows.Shell;

namespace IxviVelStudio2.Services;

public interface IProgressService
{
    int Min { get ; }

    int Max { get ; }

    int Current { get ; }

    int Percentage { get ; }

    bool IsFinished { get ; }

    bool IsIndeterminate { get ; }

    int NumberOfStages { get ; set ; }

    int CurrentStage { get ; set ; }

    bool ShowStages { get ; set ; }

    string Message { get ; set ; }

    bool ShowProgress { get ; set ; }

    void UpdateProgress(ProgressModel progress);

    void UpdateProgressExceptStages(ProgressModel progress);

    void Reset();

    string StageText { get ; }

    /// <summary>
    /// WPF's TaskbarItemInfo, which can show progress on the window's taskbar button.
    /// </summary>
    TaskbarItemInfo TaskBarInfo { get ; set ; }
}
