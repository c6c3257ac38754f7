using BelsaBex.Communications.DataContainers;

namespace BelsaBex.Communications.Option.Generation_2;

// This is a pass through helper class

/// <summary>
/// Low level class that is necessary to get optibus optistick information
/// </summary>
public class OptistickSerialInfo
{
    /// <summary>
    /// Pairs the stick information with whether it is in PBL mode.
    /// </summary>
    public OptistickInformation Info { get; set; }
    public bool IsPblMode { get; set; }
}
