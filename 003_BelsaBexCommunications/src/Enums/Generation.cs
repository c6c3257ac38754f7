namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Drive generations a link supports.
    /// </summary>
    [Flags]
    public enum Generation
    {
        Invalid = 0,
        One = 1,
        Two = 2,
        Three = 4,
        All = One | Two | Three,
    }
}
