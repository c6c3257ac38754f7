/*
 * Parses monitor text through a lexer, token stream and parser, registers this instance as the
 * parser's evaluator, and returns the object that the output rule yields.
 */
using BelsaBex.Antlr.Parsers;

using global::Antlr.Runtime;

namespace BelsaBex.Antlr
{
   public class AntlrMonitorProcessor : IMonitorEvaluator
   {
      public int InternalValue { get; set; }

      public int InternalMax { get; set; }

      public int InternalMin { get; set; }

      public int BoundaryAndDecimal { get; set; }

      public int Symbol { get; set; }

      public int DriveCode { get; set; }

      protected object ProcessMonitorAntlr(string text)
      {
          // Each call builds a fresh parser, so no parse state carries over between calls.
          MonitorAntlrParser antlrParser = new MonitorAntlrParser(new CommonTokenStream(new MonitorAntlrLexer(new ANTLRStringStream(text))));
          antlrParser.SetEvaluator(this);
          return antlrParser.output().o;
      }
   }
}
