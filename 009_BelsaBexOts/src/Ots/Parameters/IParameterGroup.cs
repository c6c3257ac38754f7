using System.Collections.Generic;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// A group of parameters as the definition lays them out.
    /// </summary>
    public interface IParameterGroup
    {
        int GroupNumber { get; }
        string Description { get; }
        bool IsVisible { get; }
        IEnumerable<IParameter> Parameters { get; }
        /// <summary>
        /// Whether a writable parameter of the group holds other than its factory default.
        /// </summary>
        bool CheckForChangesToDefaults();
    }
}
