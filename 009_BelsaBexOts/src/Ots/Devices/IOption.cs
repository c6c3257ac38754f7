using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// An option a drive carries or is reached through: an Ethernet module, an encoder, an
    /// Optistick.
    /// </summary>
    public interface IOption : IDevice
    {
        OptionType OptionType { get; }

        string DeviceName { get; }

        string Version { get; }

        IEnumerable<Trip> Trips { get; }

        /// <summary>
        /// Reads what the option tells of itself.
        /// </summary>
        Task InitialiseValues();

        IParameterMonitor GetParameterMonitor(string name);
    }
}
