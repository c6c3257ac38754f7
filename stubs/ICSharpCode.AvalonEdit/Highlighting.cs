// Stand-in for AvalonEdit's highlighting (ICSharpCode.AvalonEdit.Highlighting, .Xshd): definitions read from .xshd files and kept by name; the editor does not colour text.
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public interface IHighlightingDefinitionReferenceResolver
    {
        IHighlightingDefinition? GetDefinition(string name);
    }

    /// <summary>The definitions loaded so far, by name.</summary>
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private readonly Dictionary<string, IHighlightingDefinition> _definitions = [];

        public static HighlightingManager Instance { get; } = new();

        public IHighlightingDefinition? GetDefinition(string name) => _definitions.GetValueOrDefault(name);

        public void RegisterHighlighting(IHighlightingDefinition definition) => _definitions[definition.Name] = definition;
    }

    internal sealed class XmlHighlightingDefinition(XshdSyntaxDefinition syntax) : IHighlightingDefinition
    {
        public string Name { get; } = syntax.Name;

        public XElement Rules { get; } = syntax.Root;
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>A syntax definition as read from its .xshd file.</summary>
    public class XshdSyntaxDefinition(XElement root)
    {
        public string Name { get; } = (string?)root.Attribute("name") ?? string.Empty;

        public XElement Root { get; } = root;
    }

    public static class HighlightingLoader
    {
        public static XshdSyntaxDefinition LoadXshd(XmlReader reader) => new(XElement.Load(reader));

        public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, IHighlightingDefinitionReferenceResolver resolver)
        {
            // When the resolver is a HighlightingManager, this stub also registers the new
            // definition under its name, which AvalonEdit's Load does not do; there the resolver
            // only serves references to other definitions.
            var definition = new XmlHighlightingDefinition(syntaxDefinition);
            (resolver as HighlightingManager)?.RegisterHighlighting(definition);
            return definition;
        }
    }
}
