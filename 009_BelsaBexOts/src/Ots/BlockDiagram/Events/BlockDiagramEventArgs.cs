/*
 * Immutable payloads for block diagram events. Each class takes its values in its constructor and
 * exposes them through get-only properties, so a handler cannot change what the raiser passed.
 * PointEventArgs carries a HighPrecisionPoint and ConnectorValueChangedEventArgs a
 * ValueWithStatus; the others carry flags, a sequence number, text or a width and height.
 */
using System;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace BelsaBex.Ots.BlockDiagram.Events
{
    /// <summary>
    /// A point: where an element moved to, where a press was, or where a marker starts.
    /// </summary>
    public class PointEventArgs : EventArgs
    {
        /// <summary>
        /// SelectionManager.StartBox passes the corner where the box starts.
        /// ConnectionManager.Start passes the position given to it, which is not the start object
        /// it stores.
        /// </summary>
        public PointEventArgs(HighPrecisionPoint position) => Position = position;

        public HighPrecisionPoint Position { get; }
    }

    public class SelectionStateChangedEventArgs : EventArgs
    {
        public SelectionStateChangedEventArgs(bool isSelected) => IsSelected = isSelected;

        public bool IsSelected { get; }
    }

    public class SimulationStateChangedEventArgs : EventArgs
    {
        public SimulationStateChangedEventArgs(bool isRunning) => IsRunning = isRunning;

        public bool IsRunning { get; }
    }

    public class ErrorStateChangedEventArgs : EventArgs
    {
        public ErrorStateChangedEventArgs(bool isInErrorState) => IsInErrorState = isInErrorState;

        public bool IsInErrorState { get; }
    }

    public class ConnectorValueChangedEventArgs : EventArgs
    {
        public ConnectorValueChangedEventArgs(ValueWithStatus newValue) => NewValue = newValue;

        public ValueWithStatus NewValue { get; }
    }

    public class FoundStateChangedEventArgs : EventArgs
    {
        public FoundStateChangedEventArgs(bool isFound) => IsFound = isFound;

        public bool IsFound { get; }
    }

    public class NewSequenceNumberEventArgs : EventArgs
    {
        public NewSequenceNumberEventArgs(int sequenceNumber) => SequenceNumber = sequenceNumber;

        public int SequenceNumber { get; }
    }

    /// <summary>
    /// SelectionManager.UpdateEditOptions sends both flags together. It raises this only when at
    /// least one of them differs from the pair it reported last.
    /// </summary>
    public class EditOptionsAvailabilityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both flags are passed together, so a handler always gets the complete current pair.
        /// </summary>
        public EditOptionsAvailabilityChangedEventArgs(bool cutCopyAvailable, bool pasteAvailable)
        {
            CutCopyAvailable = cutCopyAvailable;
            PasteAvailable = pasteAvailable;
        }

        public bool CutCopyAvailable { get; }

        public bool PasteAvailable { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string newText) => NewText = newText;

        public string NewText { get; }
    }

    public class SizeChangedEventArgs : EventArgs
    {
        public SizeChangedEventArgs(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }
}
