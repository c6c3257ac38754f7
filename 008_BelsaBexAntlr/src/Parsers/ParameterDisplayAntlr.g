// Parameter display format grammar (ANTLR 3). ParameterDisplayAntlrParser.cs is its parser and
// ParameterDisplayAntlrLexer.cs its lexer; generate.sh beside it makes the C# from this file, and
// ParameterDisplayAntlr.tokens keeps the token numbers the parser was built with.
grammar ParameterDisplayAntlr;

options
{
    language = CSharp3;
    output = AST;
    tokenVocab = ParameterDisplayAntlr;
}

@lexer::namespace { BelsaBex.Antlr.Parsers }
@parser::namespace { BelsaBex.Antlr.Parsers }

@parser::members
{
    private IParamFormatEvaluator evaluator;

    public void SetEvaluator(IParamFormatEvaluator e) { evaluator = e; }
}

public output returns [object o]
    : numeric { $o = $numeric.value; }
    | driveDescription { $o = $driveDescription.desc; }
    | lookup { $o = $lookup.value; }
    ;

driveDescription returns [string desc]
    : 'driveDescription' { $desc = evaluator.DriveDescription; }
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
    | 'CURRENT' LPAREN i=INT RPAREN { $value = evaluator.GetCurrentValue(int.Parse($i.text)); }
    | 'MAX' LPAREN i=INT RPAREN { $value = evaluator.GetMax(int.Parse($i.text)); }
    | 'MIN' LPAREN i=INT RPAREN { $value = evaluator.GetMin(int.Parse($i.text)); }
    | 'BOUNDARY' LPAREN i=INT RPAREN { $value = evaluator.GetBoundary(int.Parse($i.text)); }
    | 'SYMBOL' LPAREN i=INT RPAREN { $value = evaluator.GetSymbol(int.Parse($i.text)); }
    | 'ABS' LPAREN n=numeric RPAREN { $value = evaluator.GetAbsResult($n.value); }
    | driveCode { $value = $driveCode.code; }
    | LPAREN n=numeric RPAREN { $value = $n.value; }
    | STRING
    ;

lookup returns [string value]
    : 'LOOKUP' LPAREN numeric RPAREN { $value = evaluator.Lookup($numeric.value); }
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
T__29 : 'driveDescription' ;
T__30 : 'CURRENT' ;
T__31 : 'MAX' ;
T__32 : 'MIN' ;
T__33 : 'BOUNDARY' ;
T__34 : 'SYMBOL' ;
T__35 : 'ABS' ;
T__36 : 'LOOKUP' ;
T__37 : 'DRIVE_CODE' ;
INT : '-'? '0'..'9'+ ;
HEX : '0x' ('0'..'9' | 'A'..'F')+ ;
COMMENT
    : '//' ~('\n' | '\r')* '\r'? '\n' { $channel = 99; }
    | '/*' ( options { greedy = false; } : . )* '*/' { $channel = 99; }
    ;
STRING : ('.' | '0'..'9' | 'A'..'Z' | 'a'..'z')+ ;
WS : ('\t' | '\n' | '\r' | ' ')+ { Skip(); } ;
