// Parameter range and unit selection grammar (ANTLR 3); generate.sh makes its C# parser and lexer.
// ParameterRangeAntlr.tokens numbers the tokens as the other parsers here do.
grammar ParameterRangeAntlr;

options
{
    language = CSharp3;
    tokenVocab = ParameterRangeAntlr;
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

// IF (condition) a ELSE b chooses between ranges "max:min" or units. exec is true on the branch
// that is taken; a branch not taken yields null.
public range_selection[bool exec] returns [string value]
    : r=range_choice[exec] EOF { $value = $r.value; }
    ;

range_choice[bool exec] returns [string value]
    : 'IF' LPAREN c=condition RPAREN a=range_choice[$exec && $c.value] 'ELSE' b=range_choice[$exec && !$c.value]
      { $value = $c.value ? $a.value : $b.value; }
    | max=numeric ':' min=numeric { if ($exec) $value = $max.value + ":" + $min.value; }
    ;

public unit_selection[bool exec] returns [string value]
    : u=unit_choice[exec] EOF { $value = $u.value; }
    ;

unit_choice[bool exec] returns [string value]
    : 'IF' LPAREN c=condition RPAREN a=unit_choice[$exec && $c.value] 'ELSE' b=unit_choice[$exec && !$c.value]
      { $value = $c.value ? $a.value : $b.value; }
    | u=unit { if ($exec) $value = $u.value; }
    ;

unit returns [string value]
    : ( STRING | MODULUS | DIVIDE | MULTIPLY )+ { $value = $text; }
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
T__34 : ':' ;
T__35 : 'IF' ;
T__36 : 'ELSE' ;
T__37 : 'CURRENT' ;
T__38 : 'DEFAULT' ;
T__39 : 'MULTIPLIER' ;
T__40 : 'DISPLAY_DIVISOR' ;
T__41 : 'INTERNAL' ;
T__42 : 'UNITS' ;
T__43 : 'MIN' ;
T__44 : 'MAX' ;
T__45 : 'DRIVE_CODE' ;
T__46 : 'DRIVE_SUB_CODE' ;
T__47 : 'IS_KW' ;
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
