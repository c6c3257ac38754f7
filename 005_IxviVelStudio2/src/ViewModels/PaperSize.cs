namespace IxviVelStudio2.ViewModels;

/// <summary>
/// a record that combines a name with a canvas size
/// </summary>
public record PaperSize
{
    /// <summary>
    /// Starts empty rather than null, so a record made without setting Name still yields a non-null
    /// string and compares equal on it.
    /// </summary>
    string name = string.Empty;
    /// <summary>
    /// the name of the paper size (A4, A3, Legal etc)
    /// </summary>
    public string Name { get => name; set=> name = value; }

    /// <summary>
    /// Record equality compares this field, so two sizes with the same name but different canvas
    /// sizes are unequal.
    /// </summary>
    BelsaBex.UserFiles.OTP.CanvasSize size;
    /// <summary>
    /// the canvas size in inches
    /// </summary>
    public BelsaBex.UserFiles.OTP.CanvasSize Size { get => size; set=> size = value; }
}
