/*
 * Transfer outcomes; Complete shares Ok's value 0, so the two compare equal.
 */
namespace BelsaBex.Communications.Scope;

public enum ScopeTransferStatus : int
{
    Ok,
    Error,
    Complete = Ok,
}
