namespace BelsaBex.Communications.Messages.OptibusAscii.Enums;

/// <summary>
/// Action to perform when a command 0x26 is received.
/// </summary>
internal enum OptistickSmartBootLoaderAction : byte
{
    /// <summary>
    /// Sent as the action byte of command 0x26, so each value must match what the device firmware
    /// expects.
    /// </summary>
    Reboot = 0x0,
    /// <summary>
    /// Switches between the original/old boot loader and the new one released during 2015.
    /// Invalid boot applications are considered a primary cause of irrecoverable failure for the Optistick Smart.
    /// The existing boot loader refused any and all firmware updates delivered via USB, requiring a dedicated
    /// hardware programmer to be installed, which is impractical.
    /// Supporting two boot loaders provides a lifeboat in case the newer one doesn't work.
    /// </summary>
    SwapMode = 0x1,

    /// <summary>
    /// Puts the OS in Secure Mode and depends upon the hardware-based Secure Boot loader to accept the incoming
    /// image and set it as the default to run after the next reboot. Whatever image is currently running will
    /// continue to run - the device must be rebooted to activate the new image. When running in Secure Mode, 
    /// serial number and brand code settings are not accepted. 
    /// </summary>
    EnterSecureBootLoader = 0xA5,
}
