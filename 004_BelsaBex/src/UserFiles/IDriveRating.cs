/*
 * Read-only description of one drive rating: an identifying code, power with its unit, electrical
 * figures, size and a display string.
 */
namespace BelsaBex.UserFiles
{
    public interface IDriveRating
    {
        ushort Code { get; }
        PowerUnitXml PowerUnit { get; }
        decimal Power { get; }
        decimal Current { get; }
        int Voltage { get; }
        int InputPhases { get; }
        int Size { get; }
        string RatingString { get; }
    }
}
