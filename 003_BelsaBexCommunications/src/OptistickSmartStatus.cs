using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using Newtonsoft.Json;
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
        DisconnectedWithError
    }
}
