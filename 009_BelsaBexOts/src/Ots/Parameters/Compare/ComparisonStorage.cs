using System.Collections.Generic;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Parameters.Compare
{
    /// <summary>
    /// The values of both sides of a compare, row by row, for undo and redo.
    /// </summary>
    public class ComparisonStorage
    {
        public List<ValueWithStatus> LeftValues { get; } = new List<ValueWithStatus>();

        public List<ValueWithStatus> RightValues { get; } = new List<ValueWithStatus>();
    }
}
