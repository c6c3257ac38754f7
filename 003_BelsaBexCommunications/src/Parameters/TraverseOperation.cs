/*
 * Traversal steps, plus CheckCurrentParameter, numbered implicitly from zero in declared order.
 */
namespace BelsaBex.Communications.Parameters
{
    public enum TraverseOperation
    {
        CheckCurrentParameter,
        GetNextParameter,
        GetPreviousParameter,
        GetStartOfGroup,
        GetNextGroup,
        GetPreviousGroup
    }
}
