using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// A layout item with its view control and the drive parameters its Var entries name; the
    /// item's { } expressions read those values under the Var names.
    /// </summary>
    public class VariableLink
    {
        public VariableLink(BaseItem objectType, ILayoutViewControl control, IDictionary<Variable, IParameter> variables)
        {
            ObjectType = objectType;
            Control = control;
            Variables = variables;
        }

        /// <summary>
        /// The layout item.
        /// </summary>
        public BaseItem ObjectType { get; }

        public ILayoutViewControl Control { get; }

        /// <summary>
        /// Each Var of the item with its parameter; null where the drive lacks the parameter.
        /// </summary>
        public IDictionary<Variable, IParameter> Variables { get; }

        public bool Reads(ObjectIdentifier objectId)
        {
            return Variables.Values.Any(p => p != null && p.ObjectId == objectId);
        }
    }
}
