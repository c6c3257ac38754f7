using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BelsaBex.Ots.BlockDiagram.Structure
{
    /// <summary>
    /// The blocks a diagram can be built from, read from a library XML file (see
    /// Databases/BlockLibrary.xml): groups of entries, each group with an optional image file
    /// beside the library.
    /// </summary>
    [XmlRoot("BlockLibrary")]
    public class BlockLibraryFile
    {
        [XmlElement("Group")]
        public List<BlockLibraryGroup> Groups { get; set; } = new List<BlockLibraryGroup>();
    }

    public class BlockLibrary
    {
        public BlockLibrary(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                LibraryGroups = ((BlockLibraryFile)new XmlSerializer(typeof(BlockLibraryFile)).Deserialize(stream)).Groups;
            }

            foreach (var group in LibraryGroups.Where(g => !string.IsNullOrEmpty(g.Image)))
            {
                var imagePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), group.Image);
                group.ImageBytes = File.Exists(imagePath) ? File.ReadAllBytes(imagePath) : null;
            }
        }

        public List<BlockLibraryGroup> LibraryGroups { get; }

        /// <summary>
        /// The simple block of this name, or null when the library has none.
        /// </summary>
        public SimpleBlock FindSimpleBlock(string name)
        {
            return LibraryGroups.SelectMany(g => g.Entries).OfType<SimpleBlockLibraryEntry>()
                .Select(e => e.Block).FirstOrDefault(b => b.Name == name);
        }
    }

    public class BlockLibraryGroup
    {
        [XmlAttribute] public string Name { get; set; } = "";

        /// <summary>
        /// The group's image file, relative to the library file.
        /// </summary>
        [XmlAttribute] public string Image { get; set; } = "";

        [XmlIgnore] public byte[] ImageBytes { get; set; }

        [XmlElement("Block", typeof(SimpleBlockLibraryEntry))]
        [XmlElement("Composite", typeof(CompositeBlockLibraryEntry))]
        [XmlElement("InternalConnector", typeof(InternalConnectorLibraryEntry))]
        public List<BlockLibraryEntry> Entries { get; set; } = new List<BlockLibraryEntry>();
    }

    public abstract class BlockLibraryEntry
    {
    }

    public class SimpleBlockLibraryEntry : BlockLibraryEntry
    {
        [XmlElement("Definition")]
        public SimpleBlock Block { get; set; }
    }

    /// <summary>
    /// A block made of other blocks; the palette does not offer these.
    /// </summary>
    public class CompositeBlockLibraryEntry : BlockLibraryEntry
    {
        [XmlAttribute] public string Name { get; set; } = "";
    }

    /// <summary>
    /// A named connector that joins nets on one diagram without a drawn line.
    /// </summary>
    public class InternalConnectorLibraryEntry : BlockLibraryEntry
    {
        [XmlAttribute] public string Name { get; set; } = "";
    }

    /// <summary>
    /// What a drag from the palette carries: the entry and where in the block it was grabbed.
    /// </summary>
    public class BlockDragData
    {
        public BlockDragData(BlockLibraryEntry entry, HighPrecisionPoint correction)
        {
            Entry = entry;
            Correction = correction;
        }

        public BlockLibraryEntry Entry { get; }

        public HighPrecisionPoint Correction { get; }
    }
}
