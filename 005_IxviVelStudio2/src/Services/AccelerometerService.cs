using IxviVelStudio2.Win32;
using Windows.Devices.Sensors;

namespace IxviVelStudio2.Services;

/// <summary>
/// Passes on the readings of the machine's accelerometer (Windows 10 and later), each with the
/// change in magnitude since the reading before.
/// </summary>
public class AccelerometerService(IOSVersionHelper osVersionHelper) : IAccelerometerService
{
    private readonly Accelerometer? _accelerometer =
        osVersionHelper.OperatingSystem >= WindowsVersion.Windows10 ? Accelerometer.GetDefault() : null;

    private double _lastMagnitude;

    public bool IsAvailable => _accelerometer != null;

    public uint ReportIntervalMs => _accelerometer?.ReportInterval ?? 0;

    public event EventHandler<AccelerometerSample>? ReadingAvailable;

    public void Start()
    {
        if (_accelerometer == null)
        {
            return;
        }
        _accelerometer.ReportInterval = Math.Max(_accelerometer.MinimumReportInterval, 16);
        _accelerometer.ReadingChanged += OnReadingChanged;
    }

    public void Stop()
    {
        if (_accelerometer != null)
        {
            _accelerometer.ReadingChanged -= OnReadingChanged;
        }
    }

    private void OnReadingChanged(Accelerometer sender, AccelerometerReadingChangedEventArgs args)
    {
        var r = args.Reading;
        var magnitude = Math.Sqrt(r.AccelerationX * r.AccelerationX + r.AccelerationY * r.AccelerationY +
                                  r.AccelerationZ * r.AccelerationZ);
        var delta = magnitude - _lastMagnitude;
        _lastMagnitude = magnitude;
        ReadingAvailable?.Invoke(this, new AccelerometerSample(r.AccelerationX, r.AccelerationY, r.AccelerationZ, delta));
    }

    public void Dispose()
    {
        Stop();
        GC.SuppressFinalize(this);
    }
}
