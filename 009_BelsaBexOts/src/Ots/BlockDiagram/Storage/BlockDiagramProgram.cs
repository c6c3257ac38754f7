using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.Services;

namespace BelsaBex.Ots.BlockDiagram.Storage
{
    /// <summary>
    /// The program a drive's PLC runs, compiled from the diagrams as a compiled PLC file
    /// (.opx): a header line, then one line per diagram ("D;name") and one per block in
    /// evaluation order ("B;id;library name;property=value,...;input=source id.output,..."),
    /// ended by a zero byte. The drive keeps the program, not the drawing: comment boxes,
    /// connectors and positions are not part of it.
    /// </summary>
    public static class BlockDiagramProgram
    {
        /// <summary>
        /// Header of a compiled file that any drive takes: no serial number, expiry, lock or
        /// firmware minimum.
        /// </summary>
        public const string FileHeader = "OPX;00000000000;00/00/0000;0;0;P2;0\n";

        /// <summary>
        /// Spacing of the blocks of a decompiled program, laid out in rows.
        /// </summary>
        public const double LayoutSpacing = 120;
        public const int LayoutColumns = 6;

        public static byte[] Compile(BlockDiagramSystem system)
        {
            var text = new StringBuilder();
            foreach (var diagram in system.Diagrams)
            {
                text.Append("D;").Append(diagram.Name).Append('\n');
                foreach (var block in BlockDiagramSystemView.EvaluationOrder(diagram))
                {
                    var inputs = diagram.Nets.SelectMany(n => n.Targets.Where(t => t.Block == block)
                        .Select(t => (Target: t, Source: BlockSourceOf(diagram, n.Source))).Where(l => l.Source != null)
                        .Select(l => $"{l.Target.Name}={l.Source.Block.Id}.{l.Source.Name}"));
                    text.Append($"B;{block.Id};{block.Name};")
                        .Append(string.Join(",", block.Properties.Where(p => p.Kind != PropertyKind.Lua).Select(p => $"{p.Name}={p.Value}")))
                        .Append(';').Append(string.Join(",", inputs)).Append('\n');
                }
            }

            return Encoding.ASCII.GetBytes(FileHeader + text + "\0");
        }

        /// <summary>
        /// The block output that drives a net's source: itself, or through internal connectors
        /// the source of the net that feeds the connector of their name; null when none does.
        /// </summary>
        private static ConnectionPoint BlockSourceOf(Structure.BlockDiagram diagram, ConnectionPoint source)
        {
            for (var hops = 0; source != null && source.Block == null && hops <= diagram.InternalConnectors.Count; hops++)
            {
                var name = diagram.InternalConnectors.FirstOrDefault(c => c.ConnectionPoint == source)?.Name;
                var fed = diagram.InternalConnectors.FirstOrDefault(c => c.Name == name && c.ConnectionPoint.Direction == SignalDirection.In);
                source = diagram.Nets.FirstOrDefault(n => fed != null && n.Targets.Contains(fed.ConnectionPoint))?.Source;
            }

            return source?.Block != null ? source : null;
        }

        /// <summary>
        /// Builds the diagrams back from a compiled file, such as one read from a drive.
        /// </summary>
        /// <exception cref="FormatException">The bytes are not a compiled program.</exception>
        public static BlockDiagramSystem Decompile(byte[] fileBytes, Func<string, SimpleBlock> findSimpleBlock, ILuaService luaService)
        {
            var headerEnd = Array.IndexOf(fileBytes, (byte)'\n');
            if (headerEnd < 0 || !Encoding.ASCII.GetString(fileBytes, 0, headerEnd).StartsWith("OPX;"))
            {
                throw new FormatException("Not a compiled PLC program");
            }

            var program = Encoding.ASCII.GetString(fileBytes, headerEnd + 1, fileBytes.Length - headerEnd - 1).Split('\0')[0];
            var system = new BlockDiagramSystem();
            Structure.BlockDiagram diagram = null;
            var inputs = new List<(Structure.BlockDiagram Diagram, BlockInstantiation Block, string Links)>();
            foreach (var fields in program.Split('\n').Where(l => l.Length > 0).Select(l => l.Split(';')))
            {
                if (fields[0] == "D")
                {
                    diagram = new Structure.BlockDiagram { Name = fields[1], DiagramType = system.Diagrams.Count == 0 ? DiagramType.Main : DiagramType.StateMachine };
                    system.Diagrams.Add(diagram);
                    continue;
                }

                if (fields[0] != "B" || fields.Length != 5 || diagram == null)
                {
                    throw new FormatException("Not a compiled PLC program");
                }

                var definition = findSimpleBlock(fields[2]) ?? throw new FormatException($"Unknown block {fields[2]}");
                var index = diagram.Blocks.Count;
                var block = new BlockInstantiation(definition,
                    new Position(LayoutSpacing / 2 + index % LayoutColumns * LayoutSpacing, LayoutSpacing / 2 + index / LayoutColumns * LayoutSpacing), luaService)
                {
                    Id = int.Parse(fields[1]),
                    SequenceNumber = definition.HasSequenceNumber ? diagram.Blocks.Count(b => b.Definition.HasSequenceNumber) + 1 : 0
                };
                foreach (var pair in fields[3].Split(',').Where(p => p.Contains('=')).Select(p => p.Split('=', 2)))
                {
                    var property = block.Properties.FirstOrDefault(p => p.Name == pair[0]);
                    if (property != null) property.Value = pair[1];
                }

                diagram.Blocks.Add(block);
                inputs.Add((diagram, block, fields[4]));
            }

            foreach (var (owner, block, links) in inputs)
            {
                foreach (var link in links.Split(',').Where(l => l.Contains('=')).Select(l => l.Split('=', 2)))
                {
                    var source = link[1].Split('.', 2);
                    var sourcePoint = owner.Blocks.FirstOrDefault(b => b.Id.ToString() == source[0])?.Outputs.FirstOrDefault(p => p.Name == source[1]);
                    while (block.Inputs.All(p => p.Name != link[0]) && block.Inputs.Count() < block.Definition.MaxInputs)
                    {
                        block.SetInputCount(block.Inputs.Count() + 1);
                    }

                    var targetPoint = block.Inputs.FirstOrDefault(p => p.Name == link[0]);
                    if (sourcePoint == null || targetPoint == null)
                    {
                        continue;
                    }

                    var net = owner.Nets.FirstOrDefault(n => n.Source == sourcePoint);
                    if (net == null)
                    {
                        net = new Net { Source = sourcePoint };
                        owner.Nets.Add(net);
                    }

                    net.Targets.Add(targetPoint);
                }
            }

            return system;
        }
    }
}
