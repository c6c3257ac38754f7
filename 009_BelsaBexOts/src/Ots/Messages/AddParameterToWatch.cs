using System.Collections;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelsaBex.Ots.Messages
{
    /// <summary>
    /// Asks the watch list, or the watch chart, of a drive to add the parameters of the value.
    /// </summary>
    public class AddParameterToWatch : ValueChangedMessage<IList>
    {
        public AddParameterToWatch(string driveGuid, IList parameters, bool isForChart) : base(parameters)
        {
            DriveGuid = driveGuid;
            IsForChart = isForChart;
        }

        /// <summary>
        /// The GuidString of the drive the parameters belong to.
        /// </summary>
        public string DriveGuid { get; }

        public bool IsForChart { get; }
    }
}
