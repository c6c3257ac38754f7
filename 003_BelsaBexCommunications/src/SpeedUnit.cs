namespace BelsaBex.Communications
{
    /// <summary>
    /// Units of a legacy speed value.
    /// </summary>
    public enum SpeedUnit
    {
        Rpm,
        Hz,
    }
}
