/*
 * Windows helpers: an admin check, video adapter details, and the admin shield as an ImageSource.
 */
using System.Collections.Generic;
using System.Windows.Media;
using IxviVelStudio2.Win32;

namespace IxviVelStudio2.Services;

public interface IWin32
{
    public bool IsAdmin { get ; }

    List<VideoAdapterInformation> GetVideoCardInformation();

    ImageSource GetAdminShield();
}
