/*
 * Exposes a single build timestamp as a DateTime.
 */
namespace IxviVelStudio2.Services;

public interface IBuildInformation
{
    DateTime BuildDateTime { get ; }
}
