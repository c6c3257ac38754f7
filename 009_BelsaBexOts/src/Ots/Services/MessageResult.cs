namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The button the user chose in a message box.
    /// </summary>
    public enum MessageResult
    {
        None,
        Ok,
        OK = Ok,
        Cancel,
        Yes,
        No
    }
}
