namespace IxviVelStudio2.Win32;

/// <summary>
/// One display adapter as Windows lists it.
/// </summary>
public record VideoAdapterInformation(string Name, string DeviceId);
