/*
 * Disposable accelerometer source with an availability flag, a report interval in milliseconds,
 * start and stop calls, and a sample event.
 */
namespace IxviVelStudio2.Services;

public interface IAccelerometerService : IDisposable
{
    bool IsAvailable { get ; }
    uint ReportIntervalMs { get ; }
    void Start();
    void Stop();
    event EventHandler<AccelerometerSample> ReadingAvailable;
}
