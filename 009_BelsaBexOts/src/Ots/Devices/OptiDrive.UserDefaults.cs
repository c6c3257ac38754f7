/*
 * Saves and clears a generation 3 drive's user defaults through the drive manager. A false reply
 * from the manager is turned into an InvalidOperationException naming the drive, so callers see
 * the failure as an exception.
 */
using System;
using System.Threading.Tasks;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A generation 3 drive's user defaults, through the drive manager's actions.
    /// </summary>
    public partial class OptiDrive
    {
        protected override async Task SaveUserDefaultsAsync()
        {
            if (!await Manager.SaveUserDefaultAsync(DeviceAddress).ConfigureAwait(false))
            {
                throw new InvalidOperationException($"{this} did not save its user defaults");
            }
        }

        protected override async Task ClearUserDefaultsAsync()
        {
            if (!await Manager.ClearUserDefaultAsync(DeviceAddress).ConfigureAwait(false))
            {
                throw new InvalidOperationException($"{this} did not clear its user defaults");
            }
        }
    }
}
