namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Whether the parameters of one drive can be taken over by another, and how a transfer went.
    /// </summary>
    public enum DriveCloneStatus
    {
        Ok,
        OkPartial,
        PartialFailure,
        IncompatibleDriveTypes,
        DriveTypeMismatch,
        FileAndDriveMisMatch,
        NotSameDeeType,
        IncompatiableVersions,
        DatabaseMismatch,
        NotSameRating,
        RatingMismatch,
        BadRating,
        TransferNotGuaranteed,
        TransferFailed
    }
}
