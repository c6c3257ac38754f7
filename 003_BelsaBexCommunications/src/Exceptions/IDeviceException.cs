namespace BelsaBex.Communications.Exceptions;

/// <summary>
/// An error that the device itself reported, with its raw code.
/// </summary>
public interface IDeviceException
{
    /// <summary>
    /// Gets the error code the device sent.
    /// </summary>
    int ErrorCode { get; }
}
