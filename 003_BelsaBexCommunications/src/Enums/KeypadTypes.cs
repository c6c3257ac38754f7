namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Keypad type byte of a drive's model information.
    /// </summary>
    public enum KeypadTypes : byte
    {
        None = 0,
    }
}
