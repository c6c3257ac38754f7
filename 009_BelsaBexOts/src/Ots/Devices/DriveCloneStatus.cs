namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Whether the parameters of one drive can be taken over by another, and how a transfer went.
    /// The views name some states differently; those names stand for the same value.
    /// </summary>
    public enum DriveCloneStatus
    {
        Ok,
        OkPartial,
        PartialFailure = OkPartial,
        IncompatibleDriveTypes,
        DriveTypeMismatch = IncompatibleDriveTypes,
        FileAndDriveMisMatch = IncompatibleDriveTypes,
        NotSameDeeType = IncompatibleDriveTypes,
        IncompatiableVersions,
        DatabaseMismatch = IncompatiableVersions,
        NotSameRating,
        RatingMismatch = NotSameRating,
        BadRating = NotSameRating,
        TransferNotGuaranteed,
        TransferFailed
    }
}
