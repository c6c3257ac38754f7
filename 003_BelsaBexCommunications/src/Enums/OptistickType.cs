namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Optistick kinds.
    /// </summary>
    public enum OptistickType
    {
        OptistickClassic,
        OptistickSmart,
    }
}
