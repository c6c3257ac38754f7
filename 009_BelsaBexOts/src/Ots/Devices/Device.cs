using System;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Base of the devices: the online state and its change event. A device starts offline.
    /// </summary>
    public abstract partial class Device : IDevice
    {
        private OnlineMode _onlineMode = DefaultOnlineMode;

        /// <summary>
        /// The state of a device, or of a view without one, before it has gone online.
        /// </summary>
        public static OnlineMode DefaultOnlineMode => OnlineMode.Offline;

        public event EventHandler<OnlineModeChangedEventArgs> OnlineModeChanged;

        public OnlineMode OnlineMode
        {
            get => _onlineMode;
            protected set
            {
                if (_onlineMode == value)
                {
                    return;
                }
                _onlineMode = value;
                OnlineModeChanged?.Invoke(this, new OnlineModeChangedEventArgs(value));
            }
        }
    }
}
