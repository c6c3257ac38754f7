/*
 * Immutable value record holding three axis readings and a magnitude delta.
 */
namespace IxviVelStudio2.Services
{
    public readonly record struct AccelerometerSample(double AxisX, double AxisY, double AxisZ, double MagnitudeDelta);
}
