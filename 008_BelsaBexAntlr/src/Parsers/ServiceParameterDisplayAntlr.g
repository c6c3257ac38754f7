// Service parameter display formula grammar (ANTLR 3). ServiceParameterDisplayAntlrParser.cs is
// its parser and ServiceParameterDisplayAntlrLexer.cs its lexer; generate.sh beside it makes the
// lexer's DFA tables from this file, and ServiceParameterDisplayAntlr.tokens keeps the token
// numbers the parser was built with.
grammar ServiceParameterDisplayAntlr;

options
{
    language = CSharp3;
    output = AST;
    tokenVocab = ServiceParameterDisplayAntlr;
}

@lexer::namespace { BelsaBex.Antlr.Parsers }
@parser::namespace { BelsaBex.Antlr.Parsers }

@parser::members
{
    private IServiceParamFormatEvaluator evaluator;

    public void SetEvaluator(IServiceParamFormatEvaluator e) { evaluator = e; }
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
    | 'CURRENT' LPAREN i=INT RPAREN { $value = evaluator.GetCurrentValue(int.Parse($i.text)); }
    | 'ABS' LPAREN n=numeric RPAREN { $value = evaluator.GetAbsResult($n.value); }
    | driveCode { $value = $driveCode.code; }
    | LPAREN n=numeric RPAREN { $value = $n.value; }
    | STRING
    ;

driveCode returns [int code]
    : 'DRIVE_CODE' { $code = evaluator.DriveCode; }
    ;

isKw returns [bool b]
    : 'IS_KW' { $b = evaluator.IsKw(); }
    ;

LOGICAL_OR : '||' ;
LOGICAL_AND : '&&' ;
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
T__33 : 'CURRENT' ;
T__34 : 'ABS' ;
T__35 : 'DRIVE_CODE' ;
T__36 : 'IS_KW' ;
INT : '-'? '0'..'9'+ ;
HEX : '0x' ('0'..'9' | 'A'..'F')+ ;
TRUE : 'true' | 'True' | 'TRUE' ;
FALSE : 'false' | 'False' | 'FALSE' ;
COMMENT
    : '//' ~('\n' | '\r')* '\r'? '\n' { $channel = 99; }
    | '/*' ( options { greedy = false; } : . )* '*/' { $channel = 99; }
    ;
STRING : ('.' | '0'..'9' | 'A'..'Z' | 'a'..'z')+ ;
WS : ('\t' | '\n' | '\r' | ' ')+ { Skip(); } ;
