namespace BelsaBex.Communications.Comms
{
    /// <summary>
    /// Reports how far a file transfer has gone, in percent.
    /// </summary>
    public delegate void FileTransferProgress(object sender, double percentage);
}
