/*
 * Unpacks each encoded DFA table string into a short array, keeping the input order.
 */
using System.Linq;
using global::Antlr.Runtime;

namespace BelsaBex.Antlr.Parsers
{
    static class DFAExtension
    {
        public static short[][] UnpackEncodedStringArray(string[] Trans)
        {
            return Trans.Select(DFA.UnpackEncodedString).ToArray();
        }
    }
}
