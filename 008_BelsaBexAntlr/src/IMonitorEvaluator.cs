/*
 * Declares a read-only contract of six integer properties that implementers expose.
 */
namespace BelsaBex.Antlr
{
    public interface IMonitorEvaluator
    {
        int InternalValue { get; }
        int InternalMax { get; }
        int InternalMin { get; }
        int BoundaryAndDecimal { get; }
        int Symbol { get; }
        int DriveCode { get; }
    }
}
