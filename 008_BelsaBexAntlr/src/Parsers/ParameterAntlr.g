// Parameter value, condition and assignment grammar (ANTLR 3); generate.sh makes its C#.
// ParameterAntlr.tokens numbers the tokens as the other parsers here do.
grammar ParameterAntlr;

options
{
    language = CSharp3;
    tokenVocab = ParameterAntlr;
}

@lexer::namespace { BelsaBex.Antlr.Parsers }
@parser::namespace { BelsaBex.Antlr.Parsers }

// A parse error is thrown to the caller (AntlrProcessor) instead of being recovered from.
@rulecatch
{
    catch (RecognitionException)
    {
        throw;
    }
}

@parser::members
{
    private IParamEvaluator evaluator;

    public void SetEvaluator(IParamEvaluator e) { evaluator = e; }
}

// A value: statements separated by ';', the last one giving the value. MODIFIER(g, p) = value
// writes that modifier of the parameter through the evaluator.
public processed_value returns [int value]
    : s=statement { $value = $s.value; } ( SEMI ( s=statement { $value = $s.value; } )? )* EOF
    ;

statement returns [int value]
    : p=paramRef ASSIGN
      ( (STRING (SEMI | EOF))=> t=STRING { evaluator.SetParamValue($p.group, $p.param, $p.modifier, $t.text); }
      | n=numeric { $value = $n.value; evaluator.SetParamValue($p.group, $p.param, $p.modifier, $n.value); }
      )
    | n=numeric { $value = $n.value; }
    ;

// A condition: comparisons, IS_KW, true and false joined by && and ||.
public expr returns [bool value]
    : c=condition EOF { $value = $c.value; }
    ;

condition returns [bool value]
    : a=condition_and { $value = $a.value; } ( LOGICAL_OR b=condition_and { $value = $value || $b.value; } )*
    ;

condition_and returns [bool value]
    : a=condition_atom { $value = $a.value; } ( LOGICAL_AND b=condition_atom { $value = $value && $b.value; } )*
    ;

condition_atom returns [bool value]
    : (LPAREN condition RPAREN)=> LPAREN c=condition RPAREN { $value = $c.value; }
    | TRUE { $value = true; }
    | FALSE { $value = false; }
    | 'IS_KW' { $value = evaluator.IsKw(); }
    | a=numeric
      ( EQ b=numeric { $value = $a.value == $b.value; }
      | NEQ b=numeric { $value = $a.value != $b.value; }
      | GT b=numeric { $value = $a.value > $b.value; }
      | LT b=numeric { $value = $a.value < $b.value; }
      | GTE b=numeric { $value = $a.value >= $b.value; }
      | LTE b=numeric { $value = $a.value <= $b.value; }
      )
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
    | p=paramRef { $value = evaluator.ParamValue($p.group, $p.param, $p.modifier); }
    | 'DRIVE_CODE' { $value = evaluator.DriveCode; }
    | 'DRIVE_SUB_CODE' { $value = evaluator.DriveSubCode; }
    | LPAREN n=numeric RPAREN { $value = $n.value; }
    | STRING
    ;

// MODIFIER(group, parameter): one modifier of a drive parameter, as AntlrProcessor names them.
paramRef returns [int group, int param, string modifier]
    : m=modifier LPAREN g=INT ',' p=INT RPAREN
      { $group = int.Parse($g.text); $param = int.Parse($p.text); $modifier = $m.name; }
    ;

modifier returns [string name]
    : 'CURRENT' { $name = "Current"; }
    | 'DEFAULT' { $name = "Default"; }
    | 'MULTIPLIER' { $name = "Multiplier"; }
    | 'DISPLAY_DIVISOR' { $name = "DisplayDivisor"; }
    | 'INTERNAL' { $name = "Internal"; }
    | 'UNITS' { $name = "Units"; }
    | 'MIN' { $name = "Min"; }
    | 'MAX' { $name = "Max"; }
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
T__33 : ',' ;
T__34 : 'CURRENT' ;
T__35 : 'DEFAULT' ;
T__36 : 'MULTIPLIER' ;
T__37 : 'DISPLAY_DIVISOR' ;
T__38 : 'INTERNAL' ;
T__39 : 'UNITS' ;
T__40 : 'MIN' ;
T__41 : 'MAX' ;
T__42 : 'DRIVE_CODE' ;
T__43 : 'DRIVE_SUB_CODE' ;
T__44 : 'IS_KW' ;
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
