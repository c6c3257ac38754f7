namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Supply frequency byte of a drive's model information.
    /// </summary>
    public enum PowerlineFrequency : byte
    {
        Unknown = 0,
    }
}
