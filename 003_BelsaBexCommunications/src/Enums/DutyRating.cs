namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Duty rating byte of a drive's model information.
    /// </summary>
    public enum DutyRating : byte
    {
        Normal = 0,
    }
}
