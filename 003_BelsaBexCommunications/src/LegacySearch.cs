namespace BelsaBex.Communications
{
    /// <summary>
    /// Drive generations looked for by legacy discovery.
    /// </summary>
    [Flags]
    public enum LegacySearch
    {
        None = 0,
        Gen1 = 1,
        Gen2 = 2,
    }
}
