/*
 * Tracks the interaction state of a diagram: the selection box and cut/copy/paste availability,
 * dragging of elements and of net lines, and drawing a new connection from a pin. Show and hide
 * events tell the renderer when to draw or remove the selection box and the connection marker.
 * Starting a box or a connection stores its start and status before the show event is raised, so a
 * handler can already read them. Stopping a connection does nothing unless one is under way, so a
 * repeated Stop raises no second hide event.
 */
using System;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;

namespace BelsaBex.Ots.BlockDiagram.Managers
{
    public enum SelectionManagerStatus
    {
        Idle,
        SelectionBoxActive,
        SelectionMade
    }

    public enum MoveManagerStatus
    {
        Idle,
        Moving
    }

    public enum ConnectionManagerStatus
    {
        Idle,
        Connecting
    }

    /// <summary>
    /// The selection state of a diagram and the selection box the renderer draws.
    /// </summary>
    public class SelectionManager
    {
        public event EventHandler<PointEventArgs> ShowSelectionBox;
        public event EventHandler HideSelectionBox;
        public event EventHandler<EditOptionsAvailabilityChangedEventArgs> EditOptionsAvailabilityChanged;

        /// <summary>
        /// StartBox is the only member here that changes it, setting SelectionBoxActive; EndBox
        /// leaves it as it is.
        /// </summary>
        public SelectionManagerStatus Status { get; internal set; }

        public bool IsCutCopyAvailable { get; private set; }

        public bool IsPasteAvailable { get; private set; }

        /// <summary>
        /// Kept after EndBox and replaced only by the next StartBox.
        /// </summary>
        internal HighPrecisionPoint BoxStart { get; private set; }

        internal void StartBox(HighPrecisionPoint start)
        {
            BoxStart = start;
            Status = SelectionManagerStatus.SelectionBoxActive;
            ShowSelectionBox?.Invoke(this, new PointEventArgs(start));
        }

        /// <summary>
        /// Only raises HideSelectionBox; Status and BoxStart are left unchanged.
        /// </summary>
        internal void EndBox() => HideSelectionBox?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Both flags start false, so a first call with (false, false) raises nothing. Reporting
        /// (true, false) twice raises the event once.
        /// </summary>
        internal void UpdateEditOptions(bool cutCopyAvailable, bool pasteAvailable)
        {
            // The event fires only when a flag actually changes; the stored pair is updated before
            // handlers run, so they read the new values.
            if (cutCopyAvailable != IsCutCopyAvailable || pasteAvailable != IsPasteAvailable)
            {
                IsCutCopyAvailable = cutCopyAvailable;
                IsPasteAvailable = pasteAvailable;
                EditOptionsAvailabilityChanged?.Invoke(this, new EditOptionsAvailabilityChangedEventArgs(cutCopyAvailable, pasteAvailable));
            }
        }
    }

    /// <summary>
    /// Dragging the selected elements with the left button.
    /// </summary>
    public class MoveManager
    {
        public MoveManagerStatus ManagerStatus { get; internal set; }

        internal HighPrecisionPoint LastPoint { get; set; }

        internal bool HasMoved { get; set; }
    }

    /// <summary>
    /// Drawing a new connection from a pressed pin; the renderer shows a marker from the pin to
    /// the pointer.
    /// </summary>
    public class ConnectionManager
    {
        public event EventHandler<PointEventArgs> ShowConnectionMarker;
        public event EventHandler HideConnectionMarker;

        public ConnectionManagerStatus Status { get; private set; }

        /// <summary>
        /// Held as a plain object and cleared to null by Stop.
        /// </summary>
        internal object StartPoint { get; private set; }

        internal void Start(object startPoint, HighPrecisionPoint position)
        {
            StartPoint = startPoint;
            Status = ConnectionManagerStatus.Connecting;
            ShowConnectionMarker?.Invoke(this, new PointEventArgs(position));
        }

        internal void Stop()
        {
            if (Status == ConnectionManagerStatus.Connecting)
            {
                StartPoint = null;
                Status = ConnectionManagerStatus.Idle;
                HideConnectionMarker?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Dragging a net's line; its status reads like the move manager's.
    /// </summary>
    public class NetManager
    {
        /// <summary>
        /// Shares MoveManagerStatus, so its values are Idle and Moving.
        /// </summary>
        public MoveManagerStatus Status { get; internal set; }
    }
}
