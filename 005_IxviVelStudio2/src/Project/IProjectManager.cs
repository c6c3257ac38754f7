/*
 * Holds one active project, which is opened from drives or a file or created empty, then saved to
 * a path and closed asynchronously, with opened and closed events.
 */
using System.Collections.Generic;
using BelsaBex.Ots.Devices;
using System.Threading.Tasks;

namespace IxviVelStudio2.Project;

public interface IProjectManager
{
    IDriveProject ActiveProject { get ; }

    event EventHandler ProjectClosed;

    event EventHandler ProjectOpened;

    void OpenProject(IEnumerable<IDrive> drives);

    void OpenProject(string filename);

    void CreateEmptyProject();

    bool Save(string filePath);

    Task<bool> CloseAsync();
}
