using System.Linq;
using System.Threading.Tasks;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The option a generation 3 drive carries, as its OptionType parameter tells it.
    /// </summary>
    public partial class OptiDrive
    {
        /// <summary>
        /// The value of the OptionType parameter while a lift encoder is fitted.
        /// </summary>
        public const ushort LiftEncoderOptionId = 12547;

        /// <summary>
        /// Reads the drive's OptionType parameter and keeps the connected options to it: a lift
        /// encoder is added when fitted and removed when gone. A definition without the parameter
        /// leaves the options as they are.
        /// </summary>
        public async Task CheckForOption()
        {
            var optionType = ParameterManager.GetParameter("OptionType");
            if (optionType == null)
            {
                return;
            }

            ValueWithStatus value;
            var connection = ConnectionManager.Connection;
            await connection.Start().ConfigureAwait(false);
            try
            {
                value = await Manager.ReadSingleParameterAsync(DeviceAddress, optionType.ObjectId).ConfigureAwait(false);
            }
            finally
            {
                await connection.Stop(false).ConfigureAwait(false);
            }

            if (value.IsStatusOk)
            {
                optionType.ValueRaw = value;
            }
            var fitted = value.IsStatusOk && (ushort)value.AsInt == LiftEncoderOptionId;
            var encoder = ConnectedOptions.OfType<LiftEncoder>().FirstOrDefault();
            if (fitted && encoder == null)
            {
                ConnectedOptions.Add(new LiftEncoder(connection, DeviceAddress));
            }
            else if (!fitted && encoder != null)
            {
                ConnectedOptions.Remove(encoder);
            }
        }
    }
}
