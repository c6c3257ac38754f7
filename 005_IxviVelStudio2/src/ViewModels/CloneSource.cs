/*
 * Where a clone comes from: none, a drive or a file.
 */
namespace IxviVelStudio2.ViewModels;

public enum CloneSource
{
    None = 0,
    Drive = 1,
    File = 2
}
