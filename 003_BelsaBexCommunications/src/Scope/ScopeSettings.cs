namespace BelsaBex.Communications.Scope;

/// <summary>
/// Represents the settings agreed for a scope.
/// </summary>
public class ScopeSettings
{
    /// <summary>
    /// Performs the desired scope command (but can also be returned when scope runs)
    /// </summary>
    public int ScopeCommand { get; set; }

    /// <summary>
    /// The capture mode
    /// </summary>
    public int TriggerMode { get; set; }

    /// <summary>
    /// The slope when set to single-capture
    /// </summary>
    public int TriggerSlope { get; set; }

    /// <summary>
    /// The point in the capture to trigger
    /// </summary>
    public int TriggerLevel { get; set; }

    /// <summary>
    /// Set only inside this assembly. Check IsStatusDataValid before relying on it.
    /// </summary>
    public ScopeStatusInfo ScopeStatus { get; internal set; }

    /// <summary>
        /// Indicates whether the status data is valid
        /// </summary>
    public bool IsStatusDataValid { get; set; }

    /// <summary>
        /// Which digital input is being used as a trigger?
    /// </summary>
    public int DigitalInput { get; set; }

    /// <summary>
        /// What is the sample time
    /// </summary>
    public int SampleTime { get; set; }

    /// <summary>
        /// What sampling index is used as the trigger point
    /// </summary>
    public int PreTrigger { get; set; }

    /// <summary>
    /// Each index is a single byte, so a channel index is limited to 0 to 255. Four fixed slots are
    /// provided, one for each scope channel.
    /// </summary>
    public byte Channel1Index { get; set; }
    public byte Channel2Index { get; set; }
    public byte Channel3Index { get; set; }
    public byte Channel4Index { get; set; }

    /// <summary>
    /// Used when the trigger is a trip. Its meaning otherwise is not shown here.
    /// </summary>
    public int TripCode { get; set; }
}
