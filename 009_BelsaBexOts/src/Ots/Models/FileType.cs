namespace BelsaBex.Ots.Models
{
    /// <summary>
    /// The kinds of file the program opens, told apart by their extension.
    /// </summary>
    public enum FileType
    {
        Unknown,
        Parameter,
        Scope,
        LegacyParameter,
        LegacyScope
    }
}
