namespace IxviVelStudio2.Project;

public enum SaveResult
{
    /// <summary>
    /// NothingToSave and NotSaved share the value 0, so they compare equal and switch labels on
    /// both will not compile.
    /// </summary>
    NothingToSave = 0, //There is nothing to save, so nothing needs doing
    NotSaved = 0, //Saving was not required, so nothing needs doing

    /// <summary>
    /// A result of Saved does not mean no data is left to save; check IsDirty again.
    /// </summary>
    Saved = 1, //file(s) saved, may be despite a fault (IsDirty may require another save)
    AllFilesSaved = Saved,
    SavedAs = Saved,

    Cancelled = -1, //User cancelled the save
    Cancel = Cancelled,
    Aborted = Cancelled,

    /// <summary>
    /// All negative values mean the work was not saved.
    /// </summary>
    Fault = -2, //There was a fault while saving, or some data was incorrect
    Error = Fault,
    Failed = Fault,
    SaveFailed = Fault,
}
