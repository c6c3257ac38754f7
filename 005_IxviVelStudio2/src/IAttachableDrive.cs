/*
 * Lets a type be handed an IDrive through one method call.
 */
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2;

public interface IAttachableDrive
{
    void AttachDrive(BelsaBex.Ots.Devices.IDrive drive);
}
