/*
 * Drives a block diagram editor through the same notification calls a renderer makes, so that
 * placing, wiring, moving, selecting, copying, undoing, saving, simulating and error display run
 * as they would from the mouse. NewSystem builds a system from one shared block library, with a
 * one-slot clipboard and a keyboard that never reports Shift or Control. Drop, Connect and Drag
 * turn one gesture into its ordered calls on the diagram and on the element under the pointer.
 * InputNotLed builds the input–NOT–LED chain that several tests start from. Simulation tests wait
 * on events with a five-second limit, since values arrive through ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using BelsaBex.Collections;
using BelsaBex.FileUtilities;
using BelsaBex.Ots.BlockDiagram.Managers;
using BelsaBex.Ots.BlockDiagram.Storage;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.Services;
using Xunit;

namespace BelsaBex.Tests.Ots.BlockDiagram
{
    /// <summary>
    /// The block diagram editor's jobs, driven through the system and diagram views the way
    /// 005's renderers and view model drive them.
    /// </summary>
    public class BlockDiagramTests
    {
        /// <summary>
        /// Loaded once for the type and shared by every test. Drop finds entries in it by block
        /// name, and its FindSimpleBlock is passed both to each new system and to the layout's
        /// Create.
        /// </summary>
        private static readonly BlockLibrary Library = new BlockLibrary(Path.Combine(AppContext.BaseDirectory, "Tools", "Blocks.bddfs"));

        /// <summary>The program's clipboard, which 005 supplies with WPF's.</summary>
        private sealed class Clipboard : IClipboardService
        {
            /// <summary>
            /// A single slot: each Set call replaces what was stored, and GetDataObject gives null
            /// when the stored object is not a T. Copying text therefore makes a later paste of
            /// blocks unavailable.
            /// </summary>
            private object _data;
            public void SetText(string text) => _data = text;
            public void SetDataObject<T>(T data) where T : class => _data = data;
            public T GetDataObject<T>() where T : class => _data as T;
            public bool IsPasteAvailable<T>() where T : class => _data is T;
        }

        private sealed class Keyboard : IKeyBoardService
        {
            public bool IsShiftKeyPressed => false;
            public bool IsControlKeyPressed => false;
        }

        /// <summary>
        /// Internal so that other test classes can build the same system.
        /// </summary>
        internal static BlockDiagramSystemView NewSystem() =>
            new BlockDiagramSystemView("Main", Library.FindSimpleBlock, new LuaService(false), new Clipboard(), new Keyboard());

        private static IBlockView Drop(BlockDiagramView diagram, string block, double x, double y)
        {
            // Single throws unless the library holds exactly one simple block of that name. The
            // drag offset of (0, 0) puts the block's position at (x, y), which the move test
            // relies on when it expects 300 to become 340.
            var entry = Library.LibraryGroups.SelectMany(g => g.Entries).OfType<SimpleBlockLibraryEntry>().Single(e => e.Block.Name == block);
            diagram.CreateBlockFromDragData(new BlockDragData(entry, new HighPrecisionPoint(0, 0)), new HighPrecisionPoint(x, y));
            // Relies on the new block being appended last to BlockViews.
            return diagram.BlockViews.Last();
        }

        /// <summary>
        /// The interface exposes no position, so the concrete ConnectionPointView's absolute
        /// position serves as the pointer location.
        /// </summary>
        private static HighPrecisionPoint At(IConnectionPointView point) => ((ConnectionPointView)point).AbsolutePosition;

        private static IConnectionPointView Pin(IBlockView block, string name) => block.ConnectionPoints.Single(p => p.Name == name);

        /// <summary>A drag from one pin to another, as the renderer reports it.</summary>
        private static void Connect(BlockDiagramView diagram, IConnectionPointView from, IConnectionPointView to)
        {
            // The diagram sees the preview press before the pin sees its press, and the preview
            // release before the target pin sees its release. The move with the button held gives
            // the connection manager the target point.
            diagram.NotifyPreviewLeftMouseButtonPressed(At(from));
            from.NotifyLeftMouseButtonPressed();
            diagram.NotifyMouseMoved(At(to), true);
            diagram.NotifyPreviewLeftMouseButtonReleased(At(to), true);
            to.NotifyLeftMouseButtonReleased();
        }

        /// <summary>A press on a block, a drag by (dx, dy) and the release.</summary>
        private static void Drag(BlockDiagramView diagram, IBlockView block, double dx, double dy)
        {
            // The press lands 5 units inside the block's corner. The block is told that local
            // offset while the diagram gets absolute points, so the block ends up moved by exactly
            // (dx, dy).
            var start = new HighPrecisionPoint(block.Position.X + 5, block.Position.Y + 5);
            var end = new HighPrecisionPoint(start.X + dx, start.Y + dy);
            diagram.NotifyPreviewLeftMouseButtonPressed(start);
            block.NotifyLeftMouseButtonPressed(new HighPrecisionPoint(5, 5));
            diagram.NotifyLeftMouseButtonPressed(start);
            diagram.NotifyMouseMoved(end, true);
            diagram.NotifyPreviewLeftMouseButtonReleased(end, true);
            block.NotifyLeftMouseButtonReleased(new HighPrecisionPoint(5, 5));
            diagram.NotifyLeftMouseButtonReleased(end);
        }

        /// <summary>
        /// Blocks land in BlockViews as input, NOT, LED, and nets as input→NOT then NOT→LED; the
        /// simulation tests index by this order. The second wire starts at the LED's input and ends
        /// at NOT's output, so a wire can be drawn from either end.
        /// </summary>
        internal static BlockDiagramView InputNotLed(BlockDiagramSystemView system)
        {
            var diagram = system.SelectedDiagram;
            var input = Drop(diagram, "Logic input", 100, 100);
            var not = Drop(diagram, "NOT", 300, 100);
            var led = Drop(diagram, "LED", 500, 100);
            Connect(diagram, Pin(input, "Q"), Pin(not, "A"));
            Connect(diagram, Pin(led, "A"), Pin(not, "Q"));
            return diagram;
        }

        [Fact]
        public void BlocksArePlacedConnectedMovedAndDeletedWithUndoAndRedo()
        {
            using var system = NewSystem();
            var diagram = system.SelectedDiagram;
            // The handlers record what the collections announce, so the test checks events as well
            // as contents.
            var added = new List<IBlockView>();
            var removed = new List<INetView>();
            diagram.BlockViews.Added += (_, e) => added.Add(e.Item);
            diagram.NetViews.Removed += (_, e) => removed.Add(e.Item);
            var input = Drop(diagram, "Logic input", 100, 100);
            var not = Drop(diagram, "NOT", 300, 100);
            Assert.Equal(new[] { input, not }, added);

            diagram.NotifyPreviewLeftMouseButtonPressed(At(Pin(input, "Q")));
            Pin(input, "Q").NotifyLeftMouseButtonPressed();
            Assert.Equal(ConnectionManagerStatus.Connecting, diagram.ConnectionManager.Status);
            // The input's and NOT's points number three together. While connecting, exactly one of
            // them, a point on the NOT block, is highlighted as a target, and the source pin is
            // not.
            Assert.Equal(new[] { false, true, false }, input.ConnectionPoints.Concat(not.ConnectionPoints).Select(p => p.IsHighlighted));
            diagram.NotifyPreviewLeftMouseButtonReleased(At(Pin(not, "A")), true);
            Pin(not, "A").NotifyLeftMouseButtonReleased();
            Assert.Equal(ConnectionManagerStatus.Idle, diagram.ConnectionManager.Status);
            Assert.False(Pin(not, "A").IsHighlighted);
            var net = Assert.Single(diagram.NetViews);
            Assert.True(Pin(not, "A").IsConnected);

            ((DecimalPropertyView)input.Properties[0]).Value = 1;
            Drag(diagram, not, 40, 20);
            // The block was dropped at (300, 100) and dragged by (40, 20).
            Assert.Equal((340.0, 120.0), (not.Position.X, not.Position.Y));
            Assert.Equal(MoveManagerStatus.Idle, diagram.MoveManager.ManagerStatus);
            // The net's last line now ends on the moved pin, so the net follows the block.
            Assert.Equal((At(Pin(not, "A")).X, At(Pin(not, "A")).Y), (net.Lines.Last().EndPosition.X, net.Lines.Last().EndPosition.Y));

            // The dragged block is still the selection, so Cut removes NOT and the net to it, and
            // NetViews' Removed event reports that one net.
            diagram.Cut();
            Assert.Same(input, Assert.Single(diagram.BlockViews));
            Assert.Equal(new[] { net }, removed);

            // The first undo brings back the cut block and its net at the dragged position, and
            // the second undoes the drag back to X 300. The two redos then replay the drag and the
            // cut.
            system.Undo();
            Assert.Equal(2, diagram.BlockViews.Count);
            Assert.Single(diagram.NetViews);
            Assert.Equal(340, diagram.BlockViews[1].Position.X);
            system.Undo();
            Assert.Equal((300.0, 1m), (diagram.BlockViews[1].Position.X, ((DecimalPropertyView)diagram.BlockViews[0].Properties[0]).Value));
            system.Redo();
            system.Redo();
            Assert.Single(diagram.BlockViews);
            Assert.Empty(diagram.NetViews);
        }

        [Fact]
        public void ASelectionIsCopiedAndPastedWithTheNetsBetweenIt()
        {
            using var system = NewSystem();
            var diagram = InputNotLed(system);
            Assert.False(diagram.SelectionManager.IsPasteAvailable);

            // A press on empty canvas starts a selection box. The box from (50, 50) to (450, 300)
            // takes the input at X 100 and NOT at X 300, but not the LED at X 500.
            diagram.NotifyPreviewLeftMouseButtonPressed(new HighPrecisionPoint(50, 50));
            diagram.NotifyLeftMouseButtonPressed(new HighPrecisionPoint(50, 50));
            Assert.Equal(SelectionManagerStatus.SelectionBoxActive, diagram.SelectionManager.Status);
            diagram.NotifyPreviewLeftMouseButtonReleased(new HighPrecisionPoint(450, 300), true);
            Assert.Equal(SelectionManagerStatus.SelectionMade, diagram.SelectionManager.Status);
            Assert.Equal(new[] { true, true, false }, diagram.BlockViews.Select(b => b.IsSelected));
            system.Copy();
            Assert.True(diagram.SelectionManager.IsPasteAvailable);
            // Paste adds the two copies and the net between them, giving 3 + 2 blocks and 2 + 1
            // nets. Copies are offset by 20 in X (100 → 120, 300 → 320) and become the selection.
            // The copied NOT's output stays open because the LED was not copied.
            system.Paste();

            Assert.Equal(5, diagram.BlockViews.Count);
            Assert.Equal(3, diagram.NetViews.Count);
            var pasted = diagram.BlockViews.Skip(3).ToList();
            Assert.All(pasted, b => Assert.True(b.IsSelected));
            Assert.Equal(new[] { 120.0, 320.0 }, pasted.Select(b => b.Position.X));
            Assert.True(Pin(pasted[1], "A").IsConnected);
            Assert.False(Pin(pasted[1], "Q").IsConnected);
        }

        [Fact]
        public void ASavedSystemLoadsBackEqual()
        {
            using var system = NewSystem();
            var diagram = InputNotLed(system);
            // The comment box, the property value and the second diagram give the stored layout
            // more than blocks and nets to carry.
            diagram.CreateCommentBox(new HighPrecisionPoint(100, 300));
            diagram.CommentBoxViews[0].Text = "Start";
            ((DecimalPropertyView)diagram.BlockViews[0].Properties[0]).Value = 1;
            system.AddDiagram();
            Drop(system.SelectedDiagram, "GAIN", 50, 60);
            var layout = new StorableBlockDiagramLayout();
            layout.Store(system.DiagramSystem);
            var saved = new XmlDataProcessor().SerializeXmlData(layout, true);

            // The XML is read back with XmlSerializer into a new system, then stored and written
            // again. Identical XML text shows that every stored field survived the round trip.
            var loaded = (StorableBlockDiagramLayout)new XmlSerializer(typeof(StorableBlockDiagramLayout)).Deserialize(new MemoryStream(saved));
            using var other = NewSystem();
            // Create needs the receiving system's block lookup and Lua service.
            other.Load(loaded.Create(Library.FindSimpleBlock, other.LuaService));
            var again = new StorableBlockDiagramLayout();
            again.Store(other.DiagramSystem);

            Assert.Equal(Encoding.UTF8.GetString(saved), Encoding.UTF8.GetString(new XmlDataProcessor().SerializeXmlData(again, true)));
            Assert.Equal(2, other.Diagrams.Count);
            Assert.Equal(2, other.Diagrams[0].NetViews.Count);
            Assert.Equal("Start", other.Diagrams[0].CommentBoxViews[0].Text);
        }

        [Fact]
        public void TheSimulationSetsConnectorValues()
        {
            using var system = NewSystem();
            var diagram = InputNotLed(system);
            var ledInput = Pin(diagram.BlockViews[2], "A");
            // With the input left at its default, NOT's output, and so the LED's input, turns true
            // once the simulation runs.
            var lit = new ManualResetEventSlim();
            ledInput.ValueChanged += (_, e) => { if (e.NewValue.AsBool) lit.Set(); };

            system.StartSimulation();
            Assert.True(diagram.IsSimulationRunning && diagram.BlockViews.All(b => b.IsSimulationRunning));
            Assert.True(lit.Wait(TimeSpan.FromSeconds(5)));

            var dark = new ManualResetEventSlim();
            // Net 1 is the NOT→LED wire. The handler is attached before the input changes so the
            // change cannot be missed; an input of 1 makes NOT's output false.
            diagram.NetViews[1].ValueChanged += (_, e) => { if (!e.NewValue.AsBool) dark.Set(); };
            ((DecimalPropertyView)diagram.BlockViews[0].Properties[0]).Value = 1;
            Assert.True(dark.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal("False", diagram.NetViews[1].ValueAsString);
            system.StopSimulation();
            Assert.False(diagram.BlockViews[0].IsSimulationRunning);
        }

        [Fact]
        public void InternalConnectorsOfOneNamePassTheirValueInTheSimulation()
        {
            using var system = NewSystem();
            var diagram = system.SelectedDiagram;
            var input = Drop(diagram, "Logic input", 100, 100);
            var led = Drop(diagram, "LED", 500, 100);
            // Both connectors come from the library's single internal connector entry, and no net
            // joins them. The two nets counted below are the wires to the input and to the LED, so
            // the value reaches the LED only through the connectors.
            var entry = Library.LibraryGroups.SelectMany(g => g.Entries).OfType<InternalConnectorLibraryEntry>().Single();
            diagram.CreateBlockFromDragData(new BlockDragData(entry, new HighPrecisionPoint(0, 0)), new HighPrecisionPoint(200, 100));
            diagram.CreateBlockFromDragData(new BlockDragData(entry, new HighPrecisionPoint(0, 0)), new HighPrecisionPoint(400, 100));
            Connect(diagram, Pin(input, "Q"), diagram.InternalConnectorViews[0].ConnectionPoint);
            Connect(diagram, diagram.InternalConnectorViews[1].ConnectionPoint, Pin(led, "A"));
            Assert.Equal(2, diagram.NetViews.Count);
            Assert.Equal(IConnectionPointView.BlockSide.Right, diagram.InternalConnectorViews[1].ConnectionPoint.Side);

            var lit = new ManualResetEventSlim();
            Pin(led, "A").ValueChanged += (_, e) => { if (e.NewValue.AsBool) lit.Set(); };
            ((DecimalPropertyView)input.Properties[0]).Value = 1;
            system.StartSimulation();
            Assert.True(lit.Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void InputsTheUserAddsAreEvaluatedAndRemovingThemDropsTheirNets()
        {
            using var system = NewSystem();
            var diagram = system.SelectedDiagram;
            var add = Drop(diagram, "ADD", 300, 100);
            var constant = Drop(diagram, "Constant", 100, 100);
            ((DecimalPropertyView)constant.Properties[0]).Value = 2;
            var inputs = Assert.Single(add.MultiPointConnectorViews);
            // The ADD block has one variable input group allowing 2 to 4 points. Raising it to 3
            // inserts C before the output Q.
            Assert.Equal((2, 4), (inputs.MinConnectionPoints, inputs.MaxConnectionPoints));
            inputs.ConnectionPointCount = 3;
            Assert.Equal(new[] { "A", "B", "C", "Q" }, add.ConnectionPoints.Select(p => p.Name));
            Connect(diagram, Pin(constant, "Q"), Pin(add, "C"));

            var sum = new ManualResetEventSlim();
            // Only C is wired, to a constant 2, so Q reaching 2 shows the added input is summed
            // while A and B add nothing.
            Pin(add, "Q").ValueChanged += (_, e) => { if (e.NewValue.AsInt == 2) sum.Set(); };
            system.StartSimulation();
            Assert.True(sum.Wait(TimeSpan.FromSeconds(5)));
            system.StopSimulation();

            // Dropping back to 2 points removes C together with its net, and undo restores both.
            // BlockViews[0] is the ADD block, since it was dropped first.
            inputs.ConnectionPointCount = 2;
            Assert.Empty(diagram.NetViews);
            system.Undo();
            Assert.True(Pin(diagram.BlockViews[0], "C").IsConnected);
        }

        [Fact]
        public void AnUnconnectedInputIsReportedAsAnError()
        {
            using var system = NewSystem();
            var diagram = system.SelectedDiagram;
            // Errors are shown only while no simulation runs, and the handler re-applies this on
            // every change of the system.
            system.Changed += (_, _) => system.ShowErrors = !system.IsSimulationRunning;
            var and = Drop(diagram, "AND", 300, 100);
            var input = Drop(diagram, "Logic input", 100, 100);
            Connect(diagram, Pin(input, "Q"), Pin(and, "A"));

            Assert.True(diagram.IsShowingError);
            Assert.True(and.IsShowingError);
            // B, AND's one open input, alone is flagged. The error shows on the AND block and the
            // diagram but not on the input block.
            Assert.Equal(new[] { false, true, false }, and.ConnectionPoints.Select(p => p.IsShowingError));
            Assert.False(input.IsShowingError);

            // Marking B as meant to be open clears the error from both the block and the diagram.
            Pin(and, "B").IsIntentionallyUnconnected = true;
            Assert.False(diagram.IsShowingError);
            Assert.False(and.IsShowingError);
        }
    }
}
