namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// Where a legacy drive takes a scope channel's value from.
    /// </summary>
    public enum ScopeValueSource
    {
        Scope,
        Memory,
        Calibration,
        Display
    }
}
