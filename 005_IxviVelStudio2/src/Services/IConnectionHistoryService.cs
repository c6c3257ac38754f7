/*
 * A read-only list of device connections with add, clear, save and age-based removal.
 */
using IxviVelStudio2.Models;

namespace IxviVelStudio2.Services;

public interface IConnectionHistoryService
{
    IReadOnlyCollection<DeviceConnection> Devices { get ; }

    void Save();

    void Clear();

    void RemoveIfNotSeenForDays(TimeSpan days);

    void AddToCollection(DeviceConnection device);
}
