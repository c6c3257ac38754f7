/*
 * Gives each kind of board or accessory a number, mostly counted implicitly, so inserting or
 * reordering a member shifts every value after it.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;

internal enum DeviceId
{
    Unknown = -1,
    /// <summary>
    /// Implicit counting starts at 0 here, after Unknown = -1, so the controls run from 0 to 11.
    /// </summary>
    P2SmallControl,
    P2LargeControl,
    E2Control,
    E3Control,
    Compact2E3Control,
    Compact2P2Control,      // Can no longer be build - obsolete.
    CoolvertControl,
    RapidLinkControl,
    Compact2E3BleControl,
    P2NewLift,              // Shares a board with the P2SmallControl.
    E3PlusControl,
    E3NewProcessor,         // New, lower cost E3 board.

    /// <summary>
    /// Values 12 to 16 are left unassigned and counting restarts at 17, so OptistickSmart is 34 and
    /// Pt100ThermistorModule is 37.
    /// </summary>
    OptiPort2 = 17,
    OptistickClassic,
    ExtensionIo,
    LedDisplay,
    OledDisplay,
    LineEncoder,
    HiperfaceEncoder,
    CaltelixIp66Control,
    NorvedexBasic,
    OledOptiPad,
    NorvedexRemoteKeyPad,
    CanOpenIoExtensionModule,
    HeidenhainAnalogEncoder,
    DallatiaDxExtSetOptionModule,
    OptibusAdapter,
    TftDisplay,
    TftOptiPad,
    OptistickSmart,
    BridadorOptiPort,
    BridadorTftOptiPad,
    Pt100ThermistorModule,
}
