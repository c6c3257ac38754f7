/*
 * Keeps a diagram system and one BlockDiagramView per diagram in step. New and Load build or
 * replace the model, Show reuses views by position, and every edit reported through
 * OnDiagramChanged is stored as a full snapshot for undo and redo. Undo and Redo rebuild the model
 * from a snapshot and show it through the same Show path, without recording a new state. The
 * simulation runs SimulationStep on a System.Threading.Timer thread; _simulationTimer, guarded by
 * _simulationLock, is both the running flag and the signal that stops a step already queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BelsaBex.Logging;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Storage;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// A layout of block diagrams: its main diagram and state-machine diagrams, the selected one,
    /// undo and redo of every change, and the simulation.
    /// </summary>
    public class BlockDiagramSystemView : IDisposable
    {
        /// <summary>
        /// Time between two evaluations of all blocks while the simulation runs.
        /// </summary>
        public static readonly TimeSpan SimulationPeriod = TimeSpan.FromMilliseconds(50);

        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(BlockDiagramSystemView));

        private readonly string _mainName;
        /// <summary>
        /// Views in the same order as DiagramSystem.Diagrams; Show matches them by index.
        /// </summary>
        private readonly List<BlockDiagramView> _diagrams = new List<BlockDiagramView>();
        /// <summary>
        /// Holds whole-layout snapshots, one per change, so an undo restores every diagram at once.
        /// </summary>
        private readonly GenericUndoRedoManager<StorableBlockDiagramLayout> _undoRedo = new GenericUndoRedoManager<StorableBlockDiagramLayout>();
        /// <summary>
        /// Taken by StopSimulation and by each SimulationStep, so a stop waits for a running step
        /// to finish.
        /// </summary>
        private readonly object _simulationLock = new object();
        private BlockDiagramView _selectedDiagram;
        private bool _showErrors;
        private Timer _simulationTimer;

        public BlockDiagramSystemView(string mainDiagramName, Func<string, SimpleBlock> findSimpleBlock, ILuaService luaService,
            IClipboardService clipboardService, IKeyBoardService keyBoardService)
        {
            // The services are stored before New, because the first diagram views read the
            // clipboard through this object while loading; the availability event is wired first
            // so it is in place from the first Reset.
            _mainName = mainDiagramName;
            FindSimpleBlock = findSimpleBlock;
            LuaService = luaService;
            Clipboard = clipboardService;
            KeyBoardService = keyBoardService;
            _undoRedo.UndoRedoAvailabilityChanged += (_, e) => UndoRedoAvailabilityChanged?.Invoke(this, e);
            New();
        }

        public event EventHandler Changed;
        public event EventHandler DiagramListChanged;

        /// <summary>
        /// Raised with the newly selected diagram as sender.
        /// </summary>
        public event EventHandler SelectionChanged;
        public event EventHandler<SimulationStateChangedEventArgs> SimulationStateChanged;
        public event EventHandler<UndoRedoAvailabilityEventArgs> UndoRedoAvailabilityChanged;

        public Func<string, SimpleBlock> FindSimpleBlock { get; }

        public ILuaService LuaService { get; }

        public IClipboardService Clipboard { get; }

        public IKeyBoardService KeyBoardService { get; }

        public string ImagePath { get; set; } = "";

        public BlockDiagramSystem DiagramSystem { get; private set; }

        public IReadOnlyList<BlockDiagramView> Diagrams => _diagrams;

        public BlockDiagramView SelectedDiagram
        {
            get => _selectedDiagram;
            set
            {
                // Ignores null, a view not in the list and the current selection, so
                // SelectionChanged is raised only for a real change to a shown diagram.
                if (_selectedDiagram != value && _diagrams.Contains(value))
                {
                    _selectedDiagram = value;
                    SelectionChanged?.Invoke(value, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Whether unconnected inputs are marked on the diagrams.
        /// </summary>
        public bool ShowErrors
        {
            get => _showErrors;
            set
            {
                // Always pushed to every diagram, even when the value is unchanged.
                _showErrors = value;
                _diagrams.ForEach(d => d.UpdateErrors(value));
            }
        }

        public bool IsSimulationRunning => _simulationTimer != null;

        #region Diagrams
        /// <summary>
        /// Starts again with one empty main diagram.
        /// </summary>
        public void New()
        {
            var system = new BlockDiagramSystem();
            system.Diagrams.Add(new Structure.BlockDiagram { Name = _mainName, DiagramType = DiagramType.Main });
            Load(system);
        }

        /// <summary>
        /// Shows a loaded system; its history starts here.
        /// </summary>
        public void Load(BlockDiagramSystem system)
        {
            StopSimulation();
            Show(system);
            _undoRedo.Reset(Snapshot());
        }

        /// <summary>
        /// Adds a state-machine diagram and selects it.
        /// </summary>
        public void AddDiagram()
        {
            var diagram = new Structure.BlockDiagram
            {
                Name = $"State machine {DiagramSystem.Diagrams.Count(d => d.DiagramType == DiagramType.StateMachine) + 1}",
                DiagramType = DiagramType.StateMachine
            };
            DiagramSystem.Diagrams.Add(diagram);
            var view = new BlockDiagramView(diagram, this);
            // The view must be in the list before it is selected, because the SelectedDiagram
            // setter ignores views it does not hold; the list event comes first so listeners know
            // the view when the selection arrives.
            _diagrams.Add(view);
            DiagramListChanged?.Invoke(this, EventArgs.Empty);
            SelectedDiagram = view;
            // Records the added diagram as one undo step.
            OnDiagramChanged(view);
        }

        public void RemoveDiagram(BlockDiagramView diagram)
        {
            // The main diagram is never removed, and a view not in the list is ignored.
            if (diagram.DiagramType == DiagramType.Main || !_diagrams.Remove(diagram))
            {
                return;
            }

            DiagramSystem.Diagrams.Remove(diagram.Model);
            if (_selectedDiagram == diagram)
            {
                // Falls back to the first view; SelectionChanged below is raised even when the
                // selection did not change.
                _selectedDiagram = _diagrams[0];
            }

            DiagramListChanged?.Invoke(this, EventArgs.Empty);
            SelectionChanged?.Invoke(_selectedDiagram, EventArgs.Empty);
            OnDiagramChanged(_selectedDiagram);
        }

        private void Show(BlockDiagramSystem system)
        {
            // Compared before views are added or removed, so it tells whether the number of
            // diagrams changes.
            var listChanged = system.Diagrams.Count != _diagrams.Count;
            DiagramSystem = system;
            // Existing views are reused by index and reloaded with the new model. With three views
            // and a two-diagram system, views 0 and 1 reload and RemoveRange drops the third; with
            // more diagrams than views, new views are added and RemoveRange removes none.
            for (var i = 0; i < system.Diagrams.Count; i++)
            {
                if (i < _diagrams.Count)
                {
                    _diagrams[i].Load(system.Diagrams[i]);
                }
                else
                {
                    _diagrams.Add(new BlockDiagramView(system.Diagrams[i], this));
                }
            }

            _diagrams.RemoveRange(system.Diagrams.Count, _diagrams.Count - system.Diagrams.Count);
            // Keeps the current selection when its view survives, else takes the first; the system
            // needs at least one diagram.
            var selected = _diagrams.Contains(_selectedDiagram) ? _selectedDiagram : _diagrams[0];
            // Cleared so the setter sees a change and raises SelectionChanged even when the same
            // view stays selected, letting listeners pick up its reloaded content.
            _selectedDiagram = null;
            if (listChanged)
            {
                DiagramListChanged?.Invoke(this, EventArgs.Empty);
            }

            SelectedDiagram = selected;
            _diagrams.ForEach(d => d.UpdateErrors(_showErrors));
        }

        private StorableBlockDiagramLayout Snapshot()
        {
            var layout = new StorableBlockDiagramLayout();
            // Stores the whole system, not just the diagram that changed.
            layout.Store(DiagramSystem);
            return layout;
        }

        internal void OnDiagramChanged(BlockDiagramView diagram)
        {
            // Runs after each content change, so the snapshot holds the state after it.
            _undoRedo.SaveState(Snapshot());
            diagram.UpdateErrors(_showErrors);
            Changed?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Editing
        public void Undo() => Restore(_undoRedo.Undo());

        public void Redo() => Restore(_undoRedo.Redo());

        private void Restore(StorableBlockDiagramLayout layout)
        {
            // Undo and Redo give null when there is no step to go to, and then nothing happens.
            if (layout != null)
            {
                // Shows a new model built from the snapshot without saving a state, so the
                // position in the history is kept.
                Show(layout.Create(FindSimpleBlock, LuaService));
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Copy() => SelectedDiagram?.Copy();

        public void Paste() => SelectedDiagram?.Paste();

        internal void FindBlocks(BlockView block)
        {
            foreach (var diagram in _diagrams)
            {
                foreach (BlockView other in diagram.BlockViews)
                {
                    // Marks each other block, on every diagram, with the same name and
                    // description; the block itself is never marked.
                    other.RaiseFound(other != block && other.Name == block.Name && other.Description == block.Description);
                }

                // Lets each diagram report whether it now holds found blocks.
                diagram.UpdateFound();
            }
        }

        internal void HideFoundBlocks()
        {
            foreach (var diagram in _diagrams)
            {
                foreach (BlockView other in diagram.BlockViews) other.RaiseFound(false);
                diagram.UpdateFound();
            }
        }
        #endregion

        #region Simulation
        /// <summary>
        /// Evaluates all blocks now and then every SimulationPeriod until stopped.
        /// </summary>
        public void StartSimulation()
        {
            if (IsSimulationRunning)
            {
                return;
            }

            // Views switch first so they show values from the first step, which the zero due time
            // runs at once on a thread-pool thread.
            _diagrams.ForEach(d => d.IsSimulationRunning = true);
            _simulationTimer = new Timer(_ => SimulationStep(), null, TimeSpan.Zero, SimulationPeriod);
            SimulationStateChanged?.Invoke(this, new SimulationStateChangedEventArgs(true));
        }

        public void StopSimulation()
        {
            if (!IsSimulationRunning)
            {
                return;
            }

            lock (_simulationLock)
            {
                // Disposed and cleared under the lock, so a step in progress finishes first.
                _simulationTimer.Dispose();
                _simulationTimer = null;
            }

            _diagrams.ForEach(d => d.IsSimulationRunning = false);
            SimulationStateChanged?.Invoke(this, new SimulationStateChangedEventArgs(false));
        }

        /// <summary>
        /// One pass: each block in evaluation order (blocks with a sequence number by it, then
        /// the rest) takes its inputs from their nets and sets its outputs.
        /// </summary>
        private void SimulationStep()
        {
            lock (_simulationLock)
            {
                // A callback queued before the timer was disposed can still run; finding the timer
                // null, it does nothing.
                if (_simulationTimer == null)
                {
                    return;
                }

                foreach (var diagram in DiagramSystem.Diagrams)
                {
                    // Connectors are passed before each block, so a value that one block just sent
                    // into a connector reaches blocks later in the same pass.
                    foreach (var block in EvaluationOrder(diagram))
                    {
                        PassConnectors(diagram);
                        foreach (var net in diagram.Nets)
                        {
                            // Copies each net's source value into this block's inputs only; the
                            // inputs of other blocks are set when their turn comes.
                            net.Targets.Where(t => t.Block == block).ToList().ForEach(t => t.Value = net.Source.Value);
                        }

                        try
                        {
                            block.Evaluate();
                        }
                        catch (Exception exception)
                        {
                            // A failing block is logged and skipped, so the rest of the pass still
                            // runs.
                            Log.LogWarning(exception, "Block {Name} {Id} failed to evaluate", block.Name, block.Id);
                        }
                    }

                    // A final pass lets the connectors carry the outputs of the last blocks.
                    PassConnectors(diagram);
                }
            }
        }

        /// <summary>
        /// Nets set the internal connectors they feed; each connector that feeds a net takes the
        /// value of the fed connector of its name.
        /// </summary>
        private static void PassConnectors(Structure.BlockDiagram diagram)
        {
            foreach (var net in diagram.Nets)
            {
                // Targets without a block are internal connector pins.
                net.Targets.Where(t => t.Block == null).ToList().ForEach(t => t.Value = net.Source.Value);
            }

            foreach (var connector in diagram.InternalConnectors.Where(c => c.ConnectionPoint.Direction == SignalDirection.Out))
            {
                // Takes the first fed connector of that name on the same diagram; a connector with
                // no fed partner keeps its value.
                var fed = diagram.InternalConnectors.FirstOrDefault(c => c.Name == connector.Name && c.ConnectionPoint.Direction == SignalDirection.In);
                if (fed != null)
                {
                    connector.ConnectionPoint.Value = fed.ConnectionPoint.Value;
                }
            }
        }

        /// <summary>
        /// Sequenced blocks come first by number, then the rest, with Id breaking ties. For
        /// example, Id 5 with number 2, Id 3 with number 1, and unsequenced Ids 1 and 2 give the
        /// order 3, 5, 1, 2.
        /// </summary>
        internal static IEnumerable<BlockInstantiation> EvaluationOrder(Structure.BlockDiagram diagram) =>
            diagram.Blocks.OrderBy(b => b.Definition.HasSequenceNumber ? b.SequenceNumber : int.MaxValue).ThenBy(b => b.Id);
        #endregion

        /// <summary>
        /// Disposing only stops the simulation.
        /// </summary>
        public void Dispose() => StopSimulation();
    }
}
