/*
 * Builds an IDriveProject, either from given drives or with none passed.
 */
using BelsaBex.Ots.Devices;

namespace IxviVelStudio2.Project;

public interface IDriveProjectFactory
{
    IDriveProject Create(IEnumerable<IDrive> drives);

    IDriveProject Create();
}
