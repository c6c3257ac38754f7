/*
 * Holds the state behind a tab that compares the parameter sets of two drives loaded from files,
 * one on the left and one on the right. Choosing a file, or swapping sides, runs
 * CheckForDifferences. That method rebuilds Comparisons, applies the current filter and sets a new
 * undo baseline. Copy commands move the selected values one way, mark the receiving side dirty and
 * record an undo snapshot. The save paths and Close clear the dirty flags, and Close runs TidyUp
 * before the view closes.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Logging;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Parameters.Compare;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.ViewModels;

public partial class ParameterTableCompareViewModel : ObservableObject, ITabItem
{
    public static string TabId = "ParameterCompare";
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(ParameterTableCompareViewModel));
    private readonly IMessageService _messageService;

    private readonly IDriveProjectFactory _projectFactory;
    /// <summary>
    /// Holds ComparisonStorage snapshots of the whole comparison table: CheckForDifferences resets
    /// it to a new baseline, and each Copy adds one state.
    /// </summary>
    private readonly GenericUndoRedoManager<ComparisonStorage> _undoRedoManager = new();
    private readonly IViewCloser _viewCloser;
    [ObservableProperty] private bool _canRedo;

    [ObservableProperty] private bool _canUndo;

    private AsyncRelayCommand? _closeCommand;
    /// <summary>
    /// Changing the direction also raises change notifications for the two Show flags derived from
    /// it.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShowCopyLeftToRight), nameof(ShowCopyRightToLeft))]
    private CopyDirection _copyDirection;

    /// <summary>
    /// The field initializer of _isShowAllDifferencesSelected does not run its change handler, so
    /// this keeps its enum default until one of the three filter flags is set to true.
    /// </summary>
    private ParameterDiffVisibility _diffVisibility;

    [ObservableProperty] private bool _isLeftDirty;

    [ObservableProperty] private bool _isRightDirty;
    [ObservableProperty] private bool _isShowAllDifferencesSelected = true;

    [ObservableProperty] private bool _isShowDifferencesSelected;

    [ObservableProperty] private bool _isShowSameSelected;

    /// <summary>
    /// Set only during Swap so the file-path change handlers skip CheckForDifferences while the two
    /// sides are half exchanged.
    /// </summary>
    private bool _isSwapping;

    [ObservableProperty] private IDriveView? _leftDriveView;

    [ObservableProperty] private string? _leftFilePath;

    [ObservableProperty] private bool _ratingsMatch = true;

    [ObservableProperty] private IDriveView? _rightDriveView;

    [ObservableProperty] private string? _rightFilePath;

    [ObservableProperty] private bool _showReadonly;

    public ParameterTableCompareViewModel(IMessageService messageService,
        IViewCloser viewCloser,
        IDriveProjectFactory projectFactory)
    {
        _messageService = messageService;
        _viewCloser = viewCloser;
        _projectFactory = projectFactory;

        CanRedo = _undoRedoManager.RedoAvailable;
        CanUndo = _undoRedoManager.UndoAvailable;

        _undoRedoManager.UndoRedoAvailabilityChanged += UndoRedoManager_UndoRedoAvailabilityChanged;
    }

    public ParameterComparisonCollection Comparisons { get; } = new();

    /// <summary>
    /// Copy reads this list; nothing in this class adds to it.
    /// </summary>
    public List<ParameterComparison> SelectedItems { get; } = [];
    public string Description { get; } = string.Empty;
    public string ToolTip { get; } = string.Empty;

    public bool ShowCopyLeftToRight => CopyDirection == CopyDirection.LeftToRight;
    public bool ShowCopyRightToLeft => CopyDirection == CopyDirection.RightToLeft;

    /// <summary>
    /// Optional hook for the view, invoked after the table is rebuilt.
    /// </summary>
    public Action? SetRowHeightsEqualToTallest { get; set; }
    public string Title => GetTabTitle();
    public string FilePath => string.Empty;

    public string Id => TabId;

    public bool IsDirty => IsLeftDirty || IsRightDirty;

    /// <summary>
    /// Saves each dirty side in turn. If either side is still dirty afterwards, because a save
    /// returned false or threw, it reports NothingToSave rather than Saved.
    /// </summary>
    public Task<SaveResult> SaveWorkAsync()
    {
        if (!IsDirty)
        {
            return Task.FromResult(SaveResult.NothingToSave);
        }

        if (IsLeftDirty)
        {
            SaveLeft();
        }

        if (IsRightDirty)
        {
            SaveRight();
        }

        // The save methods clear their flag only on success, so a flag that is still set here
        // means that side was not written.
        if (IsLeftDirty || IsRightDirty)
        {
            return Task.FromResult(SaveResult.NothingToSave);
        }

        return Task.FromResult(SaveResult.Saved);
    }

    /// <summary>
    /// Called by Close before the view closes; it detaches the undo event so the manager no longer
    /// holds this instance.
    /// </summary>
    public void TidyUp()
    {
        _undoRedoManager.UndoRedoAvailabilityChanged -= UndoRedoManager_UndoRedoAvailabilityChanged;

        Comparisons.DeInitialise();
    }

    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);
    // Required by ITabItem
    public OnlineMode OnlineMode => OnlineMode.Offline;
    public bool IsOnline => false;

    public string GetTabTitle()
    {
        return AppStrings.ParameterCompare;
    }

    /// <summary>
    /// Mirrors the manager's availability into the observable flags, whose change handlers refresh
    /// the Undo and Redo command states.
    /// </summary>
    private void UndoRedoManager_UndoRedoAvailabilityChanged(object? sender, UndoRedoAvailabilityEventArgs e)
    {
        CanRedo = e.CanRedo;
        CanUndo = e.CanUndo;
    }

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        // Restores the snapshot the manager returns, then reapplies the filter, because restored
        // rows need their visibility set again.
        ComparisonStorage? undoneValue = _undoRedoManager.Undo();

        if (undoneValue != null)
        {
            Comparisons.SetFromStorableData(undoneValue);
        }

        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);

        Log.LogInformation("Comparison copy has been undone");
    }

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        ComparisonStorage? redoneValue = _undoRedoManager.Redo();

        if (redoneValue != null)
        {
            Comparisons.SetFromStorableData(redoneValue);
        }

        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);

        Log.LogInformation("Comparison copy has been redone");
    }

    [RelayCommand]
    private void Copy()
    {
        if (CopyDirection == CopyDirection.None)
        {
            return;
        }

        // Items that fail CanCopyParameter are skipped in both passes. An empty selection copies
        // nothing but still records a snapshot.
        foreach (ParameterComparison item in SelectedItems.Where(item => item.CanCopyParameter())
                     .Where(item => item.IsParameterProcessPriority()))
        {
            CopyValues(item);
        }

        // IMPORTANT: Process Priority must be copied first, before other parameters. Otherwise the value is overwritten!
        foreach (ParameterComparison item in SelectedItems.Where(item => item.CanCopyParameter())
                     .Where(item => !item.IsParameterProcessPriority()))
        {
            CopyValues(item);
        }

        // Records the table after all copies as one state, so a single Undo reverts the whole
        // multi-item copy.
        _undoRedoManager.SaveState(Comparisons.GetStorableData());
    }

    /// <summary>
    /// Exceptions are logged per item, so one failing parameter does not stop the rest of the
    /// selection from being copied.
    /// </summary>
    private void CopyValues(ParameterComparison item)
    {
        try
        {
            // Only a copy that reports a change marks the receiving side dirty: left-to-right
            // dirties the right drive, right-to-left the left.
            if (item.Copy(CopyDirection))
            {
                switch (CopyDirection)
                {
                    case CopyDirection.LeftToRight:
                        IsRightDirty = true;
                        break;
                    case CopyDirection.RightToLeft:
                        IsLeftDirty = true;
                        break;
                }
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Error copying parameter value {parameter}", item.LeftParameter?.ParameterId);
        }
    }

    [RelayCommand]
    private void SaveLeftFile()
    {
        try
        {
            // Writes to the drive's own parameter file path rather than the stored LeftFilePath.
            bool? result = LeftDriveView?.SaveParametersToFile(LeftDriveView.Drive.ParameterFilePath);

            if (result is true)
            {
                IsLeftDirty = false;
                // If this differs from the current path, OnLeftFilePathChanged reruns
                // CheckForDifferences, which rebuilds the table and resets undo history.
                LeftFilePath = LeftDriveView.Drive.ParameterFilePath;
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to save parameter file");
            _messageService.ShowErrorAsync("Failed to save parameter file", AppStrings.ErrorCaption);
        }
    }

    [RelayCommand]
    private void SaveRightFile()
    {
        try
        {
            // Writes to the drive's own parameter file path rather than the stored RightFilePath.
            bool? result = RightDriveView?.SaveParametersToFile(RightDriveView.Drive.ParameterFilePath);

            if (result is true)
            {
                IsRightDirty = false;
                // A changed path triggers OnRightFilePathChanged and so a full recompare and undo
                // reset.
                RightFilePath = RightDriveView.Drive.ParameterFilePath;
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to save parameter file");
            _messageService.ShowErrorAsync("Failed to save parameter file", AppStrings.ErrorCaption);
        }
    }

    private void SaveRight()
    {
        try
        {
            if (RightDriveView == null)
            {
                return;
            }

            // Unlike SaveRightFile, this writes to the path shown for the right side and then
            // adopts the drive's reported path.
            bool saved = RightDriveView.SaveParametersToFile(RightFilePath);

            if (saved)
            {
                RightFilePath = RightDriveView.Drive.ParameterFilePath;
                IsRightDirty = false;
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to save parameter file (right)");
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToSaveParameterFile, AppStrings.ErrorCaption);
        }
    }

    private void SaveLeft()
    {
        try
        {
            if (LeftDriveView == null)
            {
                return;
            }

            // Writes to LeftFilePath; a path that changes after saving triggers a recompare
            // through OnLeftFilePathChanged.
            bool saved = LeftDriveView.SaveParametersToFile(LeftFilePath);

            if (saved)
            {
                LeftFilePath = LeftDriveView.Drive.ParameterFilePath;
                IsLeftDirty = false;
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to save parameter file (left)");
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToSaveParameterFile, AppStrings.ErrorCaption);
        }
    }

    private async Task Close()
    {
        // A clean tab closes at once. When it is dirty, NothingToSave from SaveWorkAsync here
        // means a save left a side dirty, so the tab stays open.
        if (IsDirty)
        {
            SaveResult saveResult = await SaveWorkAsync().ConfigureAwait(false);

            if (saveResult is SaveResult.Cancel or SaveResult.NothingToSave)
            {
                return;
            }
        }

        TidyUp();
        _viewCloser.Close(this);
    }

    /// <summary>
    /// Shared by both file selectors. Every failure path returns a null pair, suppressed with !, so
    /// callers must check both parts.
    /// </summary>
    private (IDriveView? DriveView, string FilePath) OpenFile()
    {
        string path = _messageService.ShowFileOpenDialog(FileExtensionStringsExtensions
            .GetAvailableExtensionsParameter(),
            FileExtensionStringsExtensions.GetAvailableExtensionDescriptionsParameter(), null);

        // A cancelled dialog gives an empty path, as does any blank one.
        if (string.IsNullOrWhiteSpace(path))
        {
            return (null, null)!;
        }

        if (!File.Exists(path))
        {
            return (null, null)!;
        }

        try
        {
            // Builds a fresh project for each file, so the two sides never share a project
            // instance.
            return (_projectFactory.Create().GetDriveFromFile(path), path);
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to open parameter file for left drive");
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToOpenFile,
                ErrorMessageStrings.Caption_CannotOpenFile);
        }

        return (null, null)!;
    }

    [RelayCommand]
    private void SelectLeftDriveFile()
    {
        (IDriveView? driveView, string filePath) = OpenFile();

        if (driveView == null || string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        // The drive view is assigned before the path because setting the path fires
        // OnLeftFilePathChanged, and CheckForDifferences must see the new drive.
        LeftDriveView = driveView;
        LeftFilePath = filePath;
    }

    [RelayCommand]
    private void SelectRightDriveFile()
    {
        (IDriveView? driveView, string filePath) = OpenFile();

        if (driveView == null || string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        // Drive first, then path, so the recompare triggered by the path change uses the new
        // drive.
        RightDriveView = driveView;
        RightFilePath = filePath;
    }

    [RelayCommand]
    private void Swap()
    {
        // Without this guard each path assignment below would run CheckForDifferences against a
        // mixed pairing of drives and paths.
        _isSwapping = true;

        IDriveView? tempDrive = RightDriveView;
        IDriveView? tempDrive2 = LeftDriveView;
        LeftDriveView = tempDrive;
        RightDriveView = tempDrive2;

        string? tempFile = LeftFilePath;
        string? tempFile2 = RightFilePath;
        RightFilePath = tempFile;
        LeftFilePath = tempFile2;

        // Dirty flags travel with their drive so unsaved edits stay attached to the side they
        // moved to.
        bool tempDirty = IsLeftDirty;
        IsLeftDirty = IsRightDirty;
        IsRightDirty = tempDirty;

        _isSwapping = false;

        // Run once after the full exchange, since the guarded path handlers skipped it.
        CheckForDifferences();
    }

    private void CheckForDifferences()
    {
        // Cleared first so the table is empty whenever a side is missing or the drives cannot be
        // compared.
        Comparisons.Clear();

        if (LeftDriveView == null)
        {
            return;
        }

        if (RightDriveView == null)
        {
            return;
        }

        // Only the two incompatible statuses stop the compare. A rating mismatch, or any other
        // status, still fills the table, with RatingsMatch reporting the mismatch.
        DriveCloneStatus dcStatus = LeftDriveView.Drive.CheckForCompatiblity(RightDriveView.Drive);

        if (dcStatus is DriveCloneStatus.IncompatibleDriveTypes or DriveCloneStatus.NotSameDeeType)
        {
            _messageService.ShowErrorAsync(ErrorMessageStrings.CannotCompareDrives, AppStrings.ErrorCaption);
            return;
        }

        RatingsMatch = dcStatus != DriveCloneStatus.NotSameRating;

        Comparisons.Update(LeftDriveView.Drive, RightDriveView.Drive);
        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);
        SetRowHeightsEqualToTallest?.Invoke();

        // Any earlier undo history belonged to the previous pair of drives, so the rebuilt table
        // becomes the only state.
        _undoRedoManager.Reset(Comparisons.GetStorableData());
    }

    #region Partial methods
    partial void OnCanRedoChanged(bool value)
    {
        RedoCommand.NotifyCanExecuteChanged();
    }

    partial void OnCanUndoChanged(bool value)
    {
        UndoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The three filter flags act as a radio group; deselecting one also fires with false, so only
    /// the flag turning true sets the mode.
    /// </summary>
    partial void OnIsShowAllDifferencesSelectedChanged(bool value)
    {
        if (!value)
        {
            return;
        }

        _diffVisibility = ParameterDiffVisibility.ShowAllDifferences;

        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);
    }

    partial void OnIsShowDifferencesSelectedChanged(bool value)
    {
        if (!value)
        {
            return;
        }

        _diffVisibility = ParameterDiffVisibility.OnlyParametersThatAreDifferent;

        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);
    }

    partial void OnIsShowSameSelectedChanged(bool value)
    {
        if (!value)
        {
            return;
        }

        _diffVisibility = ParameterDiffVisibility.OnlyParametersThatAreTheSame;

        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);
    }

    /// <summary>
    /// Loading a file, saving to a new path or swapping back through a path change all lead here.
    /// </summary>
    partial void OnLeftFilePathChanged(string? value)
    {
        if (!_isSwapping)
        {
            CheckForDifferences();
        }
    }

    partial void OnRightFilePathChanged(string? value)
    {
        if (!_isSwapping)
        {
            CheckForDifferences();
        }
    }

    /// <summary>
    /// Re-filters with the current difference mode, because the visibility call takes both settings
    /// together.
    /// </summary>
    partial void OnShowReadonlyChanged(bool value)
    {
        Comparisons.UpdateComparisonVisibility(_diffVisibility, ShowReadonly);
    }
    #endregion
}
