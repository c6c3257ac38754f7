/*
 * Holds the bindable state behind one entry in the discovered-drive list: whether it is selected,
 * the drive view it represents and a progress bar. Work reports through the Progress object. Its
 * callback moves onto the dispatcher, copies the range, position and indeterminate flag into the
 * bound properties, and makes the bar visible.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Services;
using BelsaBex.Ots.Devices;
using IxviVelStudio2.Project;

namespace IxviVelStudio2.ViewModels;

/// <summary>
/// Acts as the view model for each item in a list of discovered drives.
/// </summary>
public partial class DiscoveredDriveListItemViewModel : ObservableObject
{
    private readonly IDispatcherService _dispatcher;

    public DiscoveredDriveListItemViewModel(IDispatcherService dispatcher)
    {
        _dispatcher = dispatcher;

        // The reporter is created once, so the same instance can be handed to long-running work
        // and every report reaches UpdateProgress.
        Progress = new Progress<ProgressModel>(UpdateProgress);
    }

    [ObservableProperty]
    private int _current;

    [ObservableProperty]
    private bool _isIndeterminate;

    [ObservableProperty]
    private bool _isProgressVisible;

    /// <summary>
    /// New entries start selected.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected = true;

    [ObservableProperty]
    private IDriveView _launcher;

    /// <summary>
    /// With Minimum at 0, a bar shown before any report still has a non-empty range.
    /// </summary>
    [ObservableProperty]
    private int _maximum = 1;

    [ObservableProperty]
    private int _minimum;

    [ObservableProperty]
    private string _progressInfo = string.Empty;

    public Progress<ProgressModel> Progress { get; }

    private void UpdateProgress(ProgressModel model)
    {
        // These properties raise change notifications for the UI, so they are set on the
        // dispatcher thread whatever thread reported.
        _dispatcher.Invoke(() =>
        {
            Minimum = model.Minimum;
            Current = model.Current;
            Maximum = model.Maximum;
            IsProgressVisible = true;
            IsIndeterminate = model.IsIndeterminate;
        });
    }
}
