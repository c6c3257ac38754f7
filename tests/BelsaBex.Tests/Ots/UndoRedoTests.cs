/*
 * Checks the generic undo/redo manager of saved states. Reset starts a fresh history from one
 * state, and SaveState adds states after it. Undo and Redo return the state moved to and raise
 * availability events. Saving after an undo drops the redo path.
 */
using System.Collections.Generic;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.Extensions;
using Xunit;

namespace BelsaBex.Tests.Ots
{
    public class UndoRedoTests
    {
        [Fact]
        public void UndoAndRedoStepThroughSavedStates()
        {
            var manager = new GenericUndoRedoManager<string>();
            var events = new List<UndoRedoAvailabilityEventArgs>();
            manager.UndoRedoAvailabilityChanged += (_, e) => events.Add(e);

            // Reset sets the base state, so "a" is what the last possible Undo returns.
            manager.Reset("a");
            manager.SaveState("b");
            manager.SaveState("c");

            Assert.Equal("b", manager.Undo());
            Assert.Equal("a", manager.Undo());
            Assert.False(manager.UndoAvailable);
            // At the base state, Undo has nothing to return and gives null.
            Assert.Null(manager.Undo());
            Assert.Equal("b", manager.Redo());

            // a new change drops what could have been redone
            manager.SaveState("d");
            Assert.False(manager.RedoAvailable);
            Assert.Equal("b", manager.Undo());

            // After the last undo from "d" to "b", "a" can still be undone and "d" redone. An
            // event with only redo available was raised earlier, while at "a".
            Assert.True(events[^1].CanRedo && events[^1].CanUndo);
            Assert.Contains(events, e => !e.CanUndo && e.CanRedo);
        }

        [Fact]
        public void ResetClearsTheHistory()
        {
            var manager = new GenericUndoRedoManager<int>();
            manager.Reset(1);
            manager.SaveState(2);
            manager.Undo();

            // A second Reset drops both the undo and the redo path left by the earlier steps.
            manager.Reset(5);

            Assert.False(manager.UndoAvailable);
            Assert.False(manager.RedoAvailable);
        }
    }
}
