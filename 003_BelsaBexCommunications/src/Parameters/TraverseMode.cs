/*
 * Byte codes for moving between parameters or groups: forwards, backwards, or to a group's first
 * or last parameter.
 */
namespace BelsaBex.Communications.Parameters;

internal enum TraverseMode : byte
{
    NextParameter = 0,
    NextGroup = 1,
    PreviousParameter = 2,
    PreviousGroup = 3,
    FirstParameterInGroup = 4,
    LastParameterInGroup = 5
}
