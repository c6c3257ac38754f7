namespace FieldBus.Torrelio.SHICP;

/// <summary>
/// Contains the data and methods available to an object containing an SHICP payload item.
/// </summary>
internal class ShicpPayloadItem
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    public byte Id { get; set; }

    /// <summary>
    /// Gets or sets the length.
    /// </summary>
    /// <value>
    /// The length.
    /// </value>
    public byte Length { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    public byte[] Data { get; set; }
}
