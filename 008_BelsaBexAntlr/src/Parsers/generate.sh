#!/usr/bin/env bash
# Makes the C# lexers and parsers from the grammars here with Debian's antlr3 (3.5.3, CSharp3
# target; apt-get install -y antlr3 default-jre-headless). The build itself needs no Java.
# MonitorAntlr, ParameterDisplayAntlr: only the lexer is taken, the parser is the one kept here.
# ServiceParameterDisplayAntlr: only the lexer's DFA12 tables are taken into the lexer kept here.
set -euo pipefail
cd "$(dirname "$0")"
out=$(mktemp -d)
trap 'rm -rf "$out"' EXIT
take() { # file: "Antlr.Runtime" inside namespace BelsaBex.Antlr.Parsers would mean BelsaBex.Antlr.Runtime
    sed -e 's/\([^.:a-zA-Z]\)Antlr\.Runtime\./\1global::Antlr.Runtime./g' "$out/$1" > "$1"
}
for g in MonitorAntlr ParameterDisplayAntlr ServiceParameterDisplayAntlr ParameterAntlr ParameterRangeAntlr ScopeChannelItemAntlr; do
    antlr3 -o "$out" "$g.g"
done
take MonitorAntlrLexer.cs
take ParameterDisplayAntlrLexer.cs
for g in ParameterAntlr ParameterRangeAntlr ScopeChannelItemAntlr; do
    take ${g}Lexer.cs
    take ${g}Parser.cs
done
