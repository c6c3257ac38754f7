/*
 * Byte code modifying a traversal: none (0), wrap (1) or continue (2).
 */
namespace BelsaBex.Communications.Parameters;

internal enum TraverseOption : byte
{
    None = 0,
    Wrap = 1,
    Continue = 2
}
