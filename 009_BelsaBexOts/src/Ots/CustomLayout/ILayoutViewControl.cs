using System.Collections.Generic;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// The view control of one layout item.
    /// </summary>
    public interface ILayoutViewControl
    {
        BaseItem Item { get; }

        /// <summary>
        /// Runs the item's { } expressions.
        /// </summary>
        ILuaService LuaService { get; }

        bool CanBeMoved { get; set; }

        /// <summary>
        /// Applies the item's settings to the control.
        /// </summary>
        void InitialiseFromItem();

        /// <summary>
        /// Re-evaluates the item's { } expressions after a value it reads has changed.
        /// </summary>
        void Update(VariableLink link);

        HighPrecisionPoint Position { get; set; }

        /// <summary>
        /// The layout controls inside this one; null or empty for a control that holds none.
        /// </summary>
        IEnumerable<ILayoutViewControl> Children { get; }

        void UpdateLanguage(string languageCode);
    }
}
