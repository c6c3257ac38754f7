namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Error codes of a Gen1 error reply.
    /// </summary>
    public enum OptibusGen1ErrorCode
    {
        DriveIsBusy = 1,
        ParameterIndexOverLimit = 2,
    }
}
