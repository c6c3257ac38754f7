using System;

namespace BelsaBex.Ots.BlockDiagram.Events
{
    /// <summary>
    /// Raised when undo or redo becomes available or unavailable.
    /// </summary>
    public class UndoRedoAvailabilityEventArgs : EventArgs
    {
        public UndoRedoAvailabilityEventArgs(bool canUndo, bool canRedo)
        {
            CanUndo = canUndo;
            CanRedo = canRedo;
        }

        public bool CanUndo { get; }

        public bool CanRedo { get; }
    }
}
