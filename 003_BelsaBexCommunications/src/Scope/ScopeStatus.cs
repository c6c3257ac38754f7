/*
 * Scope states numbered from Idle = 0; ReadError shares Error's value, 3.
 */
namespace BelsaBex.Communications.Scope;

public enum ScopeStatus : int
{
  Idle,
  Armed,
  Capturing,
  Error,
  Saving,
  Unavailable,
  NotAvailable,
  ReadError = Error
}
