/*
 * Opens tool views for one attached drive view. Most tools come as an Open method paired with a
 * relay command. The parameter editor and the scope can also be opened from either of two file
 * types, and custom layouts take a Tool argument. Services, Branding, CustomTools and
 * CloseAllForThis are exposed alongside.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Devices;
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2.Resources.Branding;

namespace IxviVelStudio2.Project;

public interface IDriveViewLauncher
{
    IServiceProvider Services { get ; }

    IDriveView DriveView { get ; }

    IBranding Branding { get ; }

    /// <summary>
    /// Attach a <see cref="IDriveView"/> to this launcher
    /// </summary>
    void Attach(IDriveView drive);

    void OpenDashBoard();

    IRelayCommand OpenDashBoardCommand { get; }

    void OpenParameterEditor();

    IRelayCommand OpenParameterEditorCommand { get ; }

    void OpenParameterEditorFromFile(ParameterFile parameterFile);

    void OpenParameterEditorFromFile(ParamProgram parameterFile);

    void OpenScope();

    IRelayCommand OpenScopeCommand { get ; }

    void OpenScopeFromFile(ScopeFile scopeFile);

    void OpenScopeFromFile(ScopeProgram scopeFile);

    void OpenDriveControl();

    IRelayCommand OpenDriveControlCommand { get ; }

    void OpenCustomLayout(Tool tool);

    IRelayCommand<Tool> OpenCustomLayoutCommand { get ; }

    void OpenTripInfo();

    IRelayCommand OpenTripInfoCommand { get ; }

    void OpenFirmwareUpgrade();

    IRelayCommand OpenFirmwareUpgradeCommand { get ; }

    void OpenUpdateComms();

    IRelayCommand OpenUpdateCommsCommand { get ; }

    void OpenBlockDiagram();

    IRelayCommand OpenBlockDiagramCommand { get; }

    void CloseAllForThis();

    List<Tool> CustomTools { get ; }

    /// <summary>
    /// The only command here with no matching Open method.
    /// </summary>
    IRelayCommand OpenConnectionOptionDashboardCommand { get ; }
}
