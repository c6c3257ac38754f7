/*
 * Declares per-sub-index reads of current, max, min, boundary and symbol values, plus indexed
 * string lookup, GetAbsResult and drive details.
 */
namespace BelsaBex.Antlr
{
    public interface IParamFormatEvaluator
    {
        int GetCurrentValue(int subIndex);
        int GetMax(int subIndex);
        int GetMin(int subIndex);
        int GetBoundary(int subIndex);
        int GetSymbol(int subIndex);
        string Lookup(int lookupIndex);
        int GetAbsResult(int val);
        int DriveCode { get; }
        string DriveDescription { get; }
    }
}
