namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Whether a drive or Optistick is locked against changes, and by whom.
    /// </summary>
    public enum LockedStatus
    {
        Unobtainable,
        NotLocked,
        Unlocked,
        Locked,
        LockedByAnotherUser,
        LockedByThisUserWithDifferentHost
    }
}
