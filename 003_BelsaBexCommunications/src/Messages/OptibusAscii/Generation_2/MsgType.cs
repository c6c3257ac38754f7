namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

/// <summary>
/// Message type identifiers defined in Appendix B - Gen 2 Command Reference.
/// It's officioally defined as a 4-bit value but our parser can only return ints.
/// </summary>
internal enum MsgType
{
    /// <summary>
    /// Carried in a 4-bit field, so any value added here must stay within 0 to 15.
    /// </summary>
    Non = 0x00,
    Normal = 0x01,
    /// <summary>
    /// Command send from Control to I/O board.
    /// Response send from I/O board to Control.
    /// </summary>
    Io = 0x02,
    /// <summary>
    /// Command send from Control to Power board.
    /// Response send from Power board to Control.
    /// </summary>
    Power = 0x03,
}
