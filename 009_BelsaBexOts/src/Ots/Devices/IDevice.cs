using System;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A drive or option the program talks to; also what a parameter belongs to.
    /// </summary>
    public partial interface IDevice
    {
        OnlineMode OnlineMode { get; }

        event EventHandler<OnlineModeChangedEventArgs> OnlineModeChanged;
    }
}
