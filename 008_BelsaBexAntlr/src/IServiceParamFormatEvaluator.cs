/*
 * Declares sub-index reads, GetAbsResult, a boolean check and drive code.
 */
namespace BelsaBex.Antlr
{
    public interface IServiceParamFormatEvaluator
    {
        int GetCurrentValue(int subIndex);
        int GetAbsResult(int val);
        bool IsKw();
        int DriveCode { get; }
    }
}
