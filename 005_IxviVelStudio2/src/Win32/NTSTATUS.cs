/*
 * Defines only the success code of the Windows NTSTATUS type, which is zero, as a uint.
 */
namespace IxviVelStudio2.Win32;

public enum NTSTATUS : uint
{
    STATUS_SUCCESS = 0x00000000
}
