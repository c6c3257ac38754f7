/*
 * Declares a boolean check plus read-only drive code and power.
 */
namespace BelsaBex.Antlr
{
    public interface IScopeEvaluator
    {
        bool IsKw();
        int DriveCode { get; }
        int DrivePower { get; }
    }
}
