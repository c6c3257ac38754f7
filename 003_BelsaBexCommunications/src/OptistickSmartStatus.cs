using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Exceptions;
using System.Timers;

namespace BelsaBex.Communications
{
    /// <summary>
    /// Connection lifecycle states of an Optistick Smart; the two disconnected states tell a
    /// requested close from a failure.
    /// </summary>
    public enum OptistickSmartStatus
    {
        Idle,
        Connecting,
        Connected,
        DownloadingLogs,
        DisconnectedGracefully,
        DisconnectedWithError,
        /// <summary>
        /// The stick is locked and must be unlocked before its data can be read.
        /// </summary>
        IsLocked,
        Locked = IsLocked
    }
}
