/*
 * Converts a block diagram system to and from a form that XmlSerializer can write and read. Store
 * turns each diagram into a StorableDiagram that takes every element. Create rebuilds the diagrams
 * in stored order, finding each block's definition by library name through findSimpleBlock.
 * StorableDiagram.From can also take only some elements through an include filter. AddTo puts
 * stored elements into a diagram either unchanged (a load) or shifted, with new ids and sequence
 * numbers (a paste). Nets are stored as pin references, and a net is kept only while its source
 * and at least one target resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Services;
using CanvasSize = BelsaBex.UserFiles.OTP.CanvasSize;

namespace BelsaBex.Ots.BlockDiagram.Storage
{
    /// <summary>
    /// A block diagram layout as saved to XML: its diagrams with their blocks (by library name),
    /// nets (by block id and pin name), comment boxes and internal connectors.
    /// </summary>
    [XmlRoot("BlockDiagramLayout")]
    public class StorableBlockDiagramLayout
    {
        [XmlElement("Diagram")]
        public List<StorableDiagram> Diagrams { get; set; } = new List<StorableDiagram>();

        public void Store(BlockDiagramSystem system)
        {
            // The filter accepts everything, so every block, comment box and connector is saved,
            // along with every net whose source and a target resolve.
            Diagrams = system.Diagrams.Select(d => StorableDiagram.From(d, _ => true)).ToList();
        }

        /// <summary>
        /// Builds the system; a block its library does not hold is left out.
        /// </summary>
        public BlockDiagramSystem Create(Func<string, SimpleBlock> findSimpleBlock, ILuaService luaService)
        {
            var system = new BlockDiagramSystem();
            foreach (var stored in Diagrams)
            {
                // The name, type and paper size are set here; AddTo then fills in the content.
                var diagram = new Structure.BlockDiagram { Name = stored.Name, DiagramType = stored.DiagramType, PaperSize = stored.PaperSize };
                // A null offset keeps the stored positions, ids and sequence numbers. The list of
                // added elements is not needed here.
                stored.AddTo(diagram, findSimpleBlock, luaService, null);
                system.Diagrams.Add(diagram);
            }

            return system;
        }
    }

    /// <summary>
    /// One diagram's content. It is also used for a selection of elements, through From with a
    /// filter and AddTo with an offset.
    /// </summary>
    public class StorableDiagram
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public DiagramType DiagramType { get; set; }
        [XmlAttribute] public CanvasSize PaperSize { get; set; }

        [XmlElement("Block")]
        public List<StorableBlock> Blocks { get; set; } = new List<StorableBlock>();

        [XmlElement("Net")]
        public List<StorableNet> Nets { get; set; } = new List<StorableNet>();

        [XmlElement("CommentBox")]
        public List<StorableCommentBox> CommentBoxes { get; set; } = new List<StorableCommentBox>();

        [XmlElement("InternalConnector")]
        public List<StorableInternalConnector> InternalConnectors { get; set; } = new List<StorableInternalConnector>();

        /// <summary>
        /// The included elements of a diagram, with the net ends between included elements.
        /// </summary>
        public static StorableDiagram From(Structure.BlockDiagram diagram, Func<object, bool> include)
        {
            // Materialised as a list because a net pin refers to a connector by its index in this
            // filtered list. AddTo rebuilds the connectors in the same order, so the indexes
            // match.
            var connectors = diagram.InternalConnectors.Where(e => include(e)).ToList();
            // InputCount records the current number of inputs so SetInputCount can restore added
            // ones. Unconnected takes the name of every connection point marked intentionally
            // unconnected.
            var stored = new StorableDiagram
            {
                Name = diagram.Name,
                DiagramType = diagram.DiagramType,
                PaperSize = diagram.PaperSize,
                Blocks = diagram.Blocks.Where(e => include(e)).Select(b => new StorableBlock
                {
                    Id = b.Id,
                    Block = b.Name,
                    X = b.Position.X,
                    Y = b.Position.Y,
                    IsFlipped = b.IsFlipped,
                    SequenceNumber = b.SequenceNumber,
                    InputCount = b.Inputs.Count(),
                    Description = b.Description,
                    Properties = b.Properties.Select(p => new StorableProperty { Name = p.Name, Value = p.Value, LuaParameters = p.LuaParameters.ToList() }).ToList(),
                    Unconnected = b.ConnectionPoints.Where(p => p.IsIntentionallyUnconnected).Select(p => p.Name).ToList()
                }).ToList(),
                CommentBoxes = diagram.CommentBoxes.Where(e => include(e)).Select(c => new StorableCommentBox
                {
                    X = c.Position.X, Y = c.Position.Y, Width = c.Width, Height = c.Height, IsBorderVisible = c.IsBorderVisible, Text = c.Text
                }).ToList(),
                InternalConnectors = connectors.Select(c => new StorableInternalConnector
                {
                    Name = c.Name, X = c.Position.X, Y = c.Position.Y, Direction = c.ConnectionPoint.Direction, Signal = c.ConnectionPoint.SignalType
                }).ToList()
            };

            // Turns a net end into a stored pin, or null when its element is left out. A point
            // without a block belongs to an internal connector and is found by reference, e.g. the
            // third included connector gives Connector = 2. A block pin stores the block id with
            // Connector = -1.
            StorablePin PinOf(ConnectionPoint point)
            {
                if (point.Block == null)
                {
                    var index = connectors.FindIndex(c => c.ConnectionPoint == point);
                    return index < 0 ? null : new StorablePin { Connector = index, Pin = point.Name };
                }

                return include(point.Block) ? new StorablePin { Block = point.Block.Id, Connector = -1, Pin = point.Name } : null;
            }

            foreach (var net in diagram.Nets)
            {
                var source = PinOf(net.Source);
                var targets = net.Targets.Select(PinOf).Where(t => t != null).ToList();
                // A net whose source is left out is dropped entirely, while one that loses some
                // targets keeps the rest. For example, copying A and B when A drives B and C keeps
                // only A→B.
                if (source != null && targets.Count > 0)
                {
                    stored.Nets.Add(new StorableNet { Source = source, Targets = targets });
                }
            }

            return stored;
        }

        /// <summary>
        /// Adds the elements to a diagram and returns them. With an offset they are placed that
        /// far from where they were stored and get new ids and the next sequence numbers (a
        /// paste); without one they keep their own (a load).
        /// </summary>
        public List<object> AddTo(Structure.BlockDiagram diagram, Func<string, SimpleBlock> findSimpleBlock, ILuaService luaService, double? offset)
        {
            var added = new List<object>();
            var shift = offset ?? 0;
            // New ids start one above the highest id in the diagram, or at 1 when it has no
            // blocks; ids 3 and 7 give 8, 9 and so on.
            var nextId = diagram.Blocks.Select(b => b.Id).DefaultIfEmpty(0).Max() + 1;
            // This counts the existing blocks that use sequence numbers and adds one: with four
            // such blocks, the first pasted one gets 5.
            var nextSequence = diagram.Blocks.Count(b => b.Definition.HasSequenceNumber) + 1;
            // Maps stored ids to the new blocks, so nets find their pins even after a paste has
            // given a block a new id.
            var blocks = new Dictionary<int, BlockInstantiation>();
            foreach (var stored in Blocks)
            {
                var definition = findSimpleBlock(stored.Block);
                // A block whose library name is not found is skipped. Its id is then missing from
                // blocks, so the net ends on it resolve to null.
                if (definition == null)
                {
                    continue;
                }

                // The offset moves both axes alike: 20 takes (100, 40) to (120, 60). A block
                // without a sequence number keeps its stored value even on a paste.
                var block = new BlockInstantiation(definition, new Position(stored.X + shift, stored.Y + shift), luaService)
                {
                    Id = offset == null ? stored.Id : nextId++,
                    SequenceNumber = offset == null || !definition.HasSequenceNumber ? stored.SequenceNumber : nextSequence++,
                    IsFlipped = stored.IsFlipped,
                    Description = stored.Description
                };
                // Only properties the definition still has are restored; unknown names are
                // ignored. Stored Lua parameters are appended to the new property's list.
                foreach (var property in stored.Properties)
                {
                    var target = block.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (target != null)
                    {
                        target.Value = property.Value;
                        target.LuaParameters.AddRange(property.LuaParameters);
                    }
                }

                // This runs before the unconnected marks are applied, so marks on added inputs
                // find their pins.
                block.SetInputCount(stored.InputCount);
                block.ConnectionPoints.Where(p => stored.Unconnected.Contains(p.Name)).ToList().ForEach(p => p.IsIntentionallyUnconnected = true);
                // Keyed by stored id; if two stored blocks share an id, the later one wins for net
                // lookups.
                blocks[stored.Id] = block;
                diagram.Blocks.Add(block);
                added.Add(block);
            }

            foreach (var stored in CommentBoxes)
            {
                var commentBox = new CommentBox
                {
                    Position = new Position(stored.X + shift, stored.Y + shift), Width = stored.Width, Height = stored.Height,
                    IsBorderVisible = stored.IsBorderVisible, Text = stored.Text
                };
                diagram.CommentBoxes.Add(commentBox);
                added.Add(commentBox);
            }

            // Created in stored order so that Connector indexes still match. Each new point starts
            // as a logic input, so the stored direction and signal are copied onto it afterwards.
            var connectors = InternalConnectors.Select(c => new InternalConnector(c.Name, new Position(c.X + shift, c.Y + shift))).ToList();
            for (var i = 0; i < connectors.Count; i++)
            {
                connectors[i].ConnectionPoint.Direction = InternalConnectors[i].Direction;
                connectors[i].ConnectionPoint.SignalType = InternalConnectors[i].Signal;
            }

            diagram.InternalConnectors.AddRange(connectors);
            added.AddRange(connectors);

            // A connector index past the end of the list, an unknown block id or an unknown pin
            // name all give null.
            ConnectionPoint Find(StorablePin pin) => pin.Connector >= 0
                ? connectors.ElementAtOrDefault(pin.Connector)?.ConnectionPoint
                : blocks.TryGetValue(pin.Block, out var block) ? block.ConnectionPoints.FirstOrDefault(p => p.Name == pin.Pin) : null;

            foreach (var stored in Nets)
            {
                var net = new Net { Source = Find(stored.Source) };
                // Unresolved targets are dropped; the net is added only with a source and at least
                // one target.
                net.Targets.AddRange(stored.Targets.Select(Find).Where(t => t != null));
                if (net.Source != null && net.Targets.Count > 0)
                {
                    diagram.Nets.Add(net);
                    added.Add(net);
                }
            }

            // Blocks, comment boxes, connectors and nets, in the order they were added.
            return added;
        }
    }

    public class StorableBlock
    {
        [XmlAttribute] public int Id { get; set; }

        /// <summary>
        /// The library block's name.
        /// </summary>
        [XmlAttribute] public string Block { get; set; } = "";
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public bool IsFlipped { get; set; }
        [XmlAttribute] public int SequenceNumber { get; set; }
        [XmlAttribute] public int InputCount { get; set; }
        [XmlAttribute] public string Description { get; set; } = "";

        [XmlElement("Property")]
        public List<StorableProperty> Properties { get; set; } = new List<StorableProperty>();

        /// <summary>
        /// The inputs marked as intentionally unconnected.
        /// </summary>
        [XmlElement("Unconnected")]
        public List<string> Unconnected { get; set; } = new List<string>();
    }

    public class StorableProperty
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public string Value { get; set; } = "";

        [XmlElement("LuaParameter")]
        public List<LuaParameter> LuaParameters { get; set; } = new List<LuaParameter>();
    }

    public class StorableNet
    {
        public StorablePin Source { get; set; }

        [XmlElement("Target")]
        public List<StorablePin> Targets { get; set; } = new List<StorablePin>();
    }

    /// <summary>
    /// A pin: of the block with this id, or of the internal connector at this index (Connector
    /// 0 or more).
    /// </summary>
    public class StorablePin
    {
        /// <summary>
        /// Read only when Connector is below 0.
        /// </summary>
        [XmlAttribute] public int Block { get; set; }
        /// <summary>
        /// Defaults to -1, so a pin read without a Connector attribute is taken as a block pin.
        /// </summary>
        [XmlAttribute] public int Connector { get; set; } = -1;
        [XmlAttribute] public string Pin { get; set; } = "";
    }

    public class StorableCommentBox
    {
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public double Width { get; set; }
        [XmlAttribute] public double Height { get; set; }
        [XmlAttribute] public bool IsBorderVisible { get; set; }
        /// <summary>
        /// Without XmlAttribute this is written as a child element, unlike the other members.
        /// </summary>
        public string Text { get; set; } = "";
    }

    public class StorableInternalConnector
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public SignalDirection Direction { get; set; }
        [XmlAttribute] public SignalType Signal { get; set; }
    }
}
