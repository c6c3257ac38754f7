/*
 * Where a clone goes: a drive or a serial port.
 */
namespace IxviVelStudio2.ViewModels;

public enum CloneTarget
{
    Drive,
    SerialPort,
}
