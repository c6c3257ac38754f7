namespace BelsaBex.Communications.Discovery;

/// <summary>
/// The model information a Gen3 drive holds.
/// </summary>
public interface IModelInfo
{
}
