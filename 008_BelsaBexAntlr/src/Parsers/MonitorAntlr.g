// Monitor display formula grammar (ANTLR 3). MonitorAntlrParser.cs is its parser and
// MonitorAntlrLexer.cs its lexer; generate.sh beside it makes the C# from this file, and
// MonitorAntlr.tokens keeps the token numbers the parser was built with.
grammar MonitorAntlr;

options
{
    language = CSharp3;
    output = AST;
    tokenVocab = MonitorAntlr;
}

@lexer::namespace { BelsaBex.Antlr.Parsers }
@parser::namespace { BelsaBex.Antlr.Parsers }

@parser::members
{
    private IMonitorEvaluator evaluator;

    public void SetEvaluator(IMonitorEvaluator e) { evaluator = e; }
}

public output returns [object o]
    : numeric { $o = $numeric.value; }
    ;

numeric returns [int value]
    : a=numeric_or { $value = $a.value; }
    ;

numeric_or returns [int value]
    : a=numeric_xor { $value = $a.value; } ( BITWISE_OR b=numeric_xor { $value |= $b.value; } )*
    ;

numeric_xor returns [int value]
    : a=numeric_and { $value = $a.value; } ( XOR b=numeric_and { $value ^= $b.value; } )*
    ;

numeric_and returns [int value]
    : a=numeric_shift { $value = $a.value; } ( BITWISE_AND b=numeric_shift { $value &= $b.value; } )*
    ;

numeric_shift returns [int value]
    : a=numeric_add_sub { $value = $a.value; }
      ( SHIFT_LEFT b=numeric_add_sub { $value <<= $b.value; }
      | SHIFT_RIGHT b=numeric_add_sub { $value >>= $b.value; }
      )?
    ;

numeric_add_sub returns [int value]
    : a=numeric_mult_div { $value = $a.value; }
      ( ADD b=numeric_mult_div { $value += $b.value; }
      | SUBTRACT b=numeric_mult_div { $value -= $b.value; }
      )*
    ;

numeric_mult_div returns [int value]
    : a=numericAtom { $value = $a.value; }
      ( MULTIPLY b=numericAtom { $value *= $b.value; }
      | DIVIDE b=numericAtom { $value /= $b.value; }
      | MODULUS b=numericAtom { $value \%= $b.value; }
      )*
    ;

numericAtom returns [int value]
    : INT { $value = int.Parse($INT.text); }
    | HEX { $value = TalleVex.ParseHexValue($HEX.text); }
    | 'CURRENT' LPAREN current=INT RPAREN { $value = evaluator.InternalValue; }
    | 'MAX' LPAREN current=INT RPAREN { $value = evaluator.InternalMax; }
    | 'MIN' LPAREN current=INT RPAREN { $value = evaluator.InternalMin; }
    | 'BOUNDARY' LPAREN current=INT RPAREN { $value = evaluator.BoundaryAndDecimal; }
    | 'SYMBOL' LPAREN symbol=INT RPAREN { $value = evaluator.Symbol; }
    | driveCode { $value = $driveCode.code; }
    | LPAREN numeric RPAREN { $value = $numeric.value; }
    | STRING
    ;

driveCode returns [int code]
    : 'DRIVE_CODE' { $code = evaluator.DriveCode; }
    ;

BITWISE_OR : '|' ;
BITWISE_AND : '&' ;
XOR : '^' ;
EQ : '==' ;
NEQ : '!=' ;
GT : '>' ;
LT : '<' ;
GTE : '>=' ;
LTE : '<=' ;
ASSIGN : '=' ;
ADD : '+' ;
SUBTRACT : '-' ;
MULTIPLY : '*' ;
DIVIDE : '/' ;
MODULUS : '%' ;
SHIFT_LEFT : '<<' ;
SHIFT_RIGHT : '>>' ;
LPAREN : '(' ;
RPAREN : ')' ;
SEMI : ';' ;
T__29 : 'CURRENT' ;
T__30 : 'MAX' ;
T__31 : 'MIN' ;
T__32 : 'BOUNDARY' ;
T__33 : 'SYMBOL' ;
T__34 : 'DRIVE_CODE' ;
INT : '-'? '0'..'9'+ ;
HEX : '0x' ('0'..'9' | 'A'..'F')+ ;
COMMENT
    : '//' ~('\n' | '\r')* '\r'? '\n' { $channel = 99; }
    | '/*' ( options { greedy = false; } : . )* '*/' { $channel = 99; }
    ;
STRING : ('.' | '0'..'9' | 'A'..'Z' | 'a'..'z')+ ;
WS : ('\t' | '\n' | '\r' | ' ')+ { Skip(); } ;
