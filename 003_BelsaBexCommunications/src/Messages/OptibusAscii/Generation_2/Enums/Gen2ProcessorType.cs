namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;

/// <summary>
/// Processor Type Code. Stored in device info 'processor type code' field. Used in programming camera to identify the target processor.
/// </summary>
/// <remarks>
/// <para>
/// *** DEPRECATED **
///     Some processor type codes no-longer used for building - so can be recycled for new processors.
/// </para>
/// <para>
/// *** NOTES ***
///     All the numbers assigned to each processor type is the same as the numbers assigned to 'image type code'
///     in the Programming Camera Image Information Data. So assigned values determines what gets programmed 
///     into the device if the user is trying to make the device run a different build
///     (eg  E3 board being programmed with OptiPort image).
/// </para>
/// </remarks>
internal enum Gen2ProcessorType
{
    /// <summary>
    /// Several names below share numeric values, so converting a number back to a name gives one of
    /// them only and switch statements cannot list both.
    /// </summary>
    Unknown = -1,
    STM32F103VCT6 = 0,

    /// <summary>
    /// Locked (uses "Infinity Fix" JTAG_DIS) 8051 processor. ** No-longer used **
    /// </summary>
    STM32F101C8T6 = 1,
    /// <summary>
    /// Locked (uses "Infinity Fix" JTAG_DIS) 8051 processor. ** No-longer used **
    /// main P2 10-way 'small' control board and reed switch board.
    /// </summary>
    STM32F100CBT6 = 2,
    /// <summary>
    /// Locked (uses "Infinity Fix" JTAG_DIS) 8051 processor. ** No-longer used **
    /// main P2 'large' control board.
    /// </summary>
    STM32F100RCT6 = 3,     
    /// <summary>
    /// Locked (uses "Infinity Fix" JTAG_DIS) 8051 processor. ** No-longer used **
    /// main E3 control board.
    /// </summary>
    STM32F103R8T6 = 4, 
    /// <summary>
    /// The chip-named members run 0 to 9 and mirror the image type codes, so values must never be
    /// reassigned.
    /// </summary>
    STM32F072RBT6 = 5,
    /// <summary>
    /// XMC1302 No longer programmed except via debug port since Optistick SW v4.11.
    /// </summary>
    XMC1302 = 6,        // No-longer used for programming.
    STM32F101RET6 = 7,
    /// <summary>
    /// No-longer used for programming.
    /// </summary>
    TMPM4KLFWUG = 8,
    STM32G0B1 = 9,

    /// <summary>
    /// Board-role aliases map onto the same codes as the chip names, e.g. E3Io, C2E3Io and
    /// OptistickSmart are all 5.
    /// </summary>
    P2Io = 0x00,
    OptiPort = 0x02,
    Oled = 0x03,
    E2Io = 0x04,
    C2E3Io = 0x05,
    E3Io = 0x05,
    OptistickSmart = 0x05,
    E3Power = 0x06,
    C2E3Power = 0x06,
    RapidlinkPower = 0x06,
    Tft = 0x07,
    P3Power = 0x08,
    E3Plus = 0x09,
}
