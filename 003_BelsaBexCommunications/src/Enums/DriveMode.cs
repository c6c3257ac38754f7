namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Operating and programming modes; Prog1 and Prog2 may be set together.
    /// </summary>
    [Flags]
    public enum DriveMode
    {
        Unknown = 0,
        Normal = 1,
        Prog1 = 2,
        Prog2 = 4,
    }
}
