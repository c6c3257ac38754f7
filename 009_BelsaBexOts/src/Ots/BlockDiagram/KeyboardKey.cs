namespace BelsaBex.Ots.BlockDiagram
{
    /// <summary>
    /// The keys a diagram reacts to. The values are those of the WPF Key enumeration, so the
    /// program converts a key by casting it.
    /// </summary>
    public enum KeyboardKey
    {
        None = 0,
        Left = 23,
        Up = 24,
        Right = 25,
        Down = 26
    }
}
