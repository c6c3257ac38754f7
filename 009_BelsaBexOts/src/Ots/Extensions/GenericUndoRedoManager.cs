using System;
using System.Collections.Generic;
using BelsaBex.Ots.BlockDiagram.Events;

namespace BelsaBex.Ots.Extensions
{
    /// <summary>
    /// Undo and redo over whole snapshots of a state. The caller saves a snapshot after each
    /// change; undo steps back to the snapshot before it and redo forward again. A new snapshot
    /// after an undo drops what could have been redone.
    /// </summary>
    public class GenericUndoRedoManager<T>
    {
        private readonly Stack<T> _undoStack = new Stack<T>();
        private readonly Stack<T> _redoStack = new Stack<T>();
        private T _current;

        public event EventHandler<UndoRedoAvailabilityEventArgs> UndoRedoAvailabilityChanged;

        public bool UndoAvailable => _undoStack.Count > 0;

        public bool RedoAvailable => _redoStack.Count > 0;

        /// <summary>
        /// Starts the history again from this state.
        /// </summary>
        public void Reset(T initialState)
        {
            Change(() =>
            {
                _undoStack.Clear();
                _redoStack.Clear();
                _current = initialState;
            });
        }

        /// <summary>
        /// Records the state after a change.
        /// </summary>
        public void SaveState(T state)
        {
            Change(() =>
            {
                _undoStack.Push(_current);
                _redoStack.Clear();
                _current = state;
            });
        }

        /// <summary>
        /// Returns the state before the last change, or the default when there is nothing to undo.
        /// </summary>
        public T Undo()
        {
            if (!UndoAvailable)
            {
                return default;
            }

            Change(() =>
            {
                _redoStack.Push(_current);
                _current = _undoStack.Pop();
            });
            return _current;
        }

        /// <summary>
        /// Returns the state that the last undo stepped back from, or the default when there is
        /// nothing to redo.
        /// </summary>
        public T Redo()
        {
            if (!RedoAvailable)
            {
                return default;
            }

            Change(() =>
            {
                _undoStack.Push(_current);
                _current = _redoStack.Pop();
            });
            return _current;
        }

        private void Change(Action change)
        {
            bool couldUndo = UndoAvailable;
            bool couldRedo = RedoAvailable;
            change();
            if (couldUndo != UndoAvailable || couldRedo != RedoAvailable)
            {
                UndoRedoAvailabilityChanged?.Invoke(this, new UndoRedoAvailabilityEventArgs(UndoAvailable, RedoAvailable));
            }
        }
    }
}
