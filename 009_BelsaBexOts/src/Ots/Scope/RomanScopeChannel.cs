using BelsaBex.Ots.Parameters;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// A scope channel for a parameter the drive keeps hidden; offered only at the raised
    /// visibility level.
    /// </summary>
    public class RomanScopeChannel : ScopeParameter
    {
        public RomanScopeChannel(IParameter parameter) : base(parameter)
        {
        }
    }
}
