/*
 * Parses and evaluates a small display-format expression language in one pass with the ANTLR 3
 * runtime: each rule method both matches tokens and computes a value, so the result is known as
 * soon as parsing ends. The entry rule output() looks at the first token and takes one of three
 * paths: a numeric expression, the 'driveDescription' keyword or a LOOKUP(...) call. It returns an
 * int or a string in output_return.o. Numeric expressions descend through one method per
 * precedence level, from bitwise OR down to numericAtom, and each level returns its value in a
 * small *_return object together with an AST fragment built through the tree adaptor. Values that
 * depend on the drive or its parameters come from an IParamFormatEvaluator, which SetEvaluator
 * must supply before any rule that reads it runs. Each rule catches recognition errors itself,
 * reports them, recovers, and returns whatever value it had reached.
 */
namespace  BelsaBex.Antlr.Parsers  {
using System.Linq;

using System.Collections.Generic;
using global::Antlr.Runtime;
using Stack = System.Collections.Generic.Stack<object>;
using global::Antlr.Runtime.Tree;

/// <summary>
/// Recursive-descent parser that evaluates its rules as it matches them. The binary levels, from
/// loosest to tightest, are OR, XOR, AND, shift, add/subtract and multiply/divide/modulus, with
/// numericAtom underneath. Every level except shift folds its operands left to right in a loop.
/// </summary>
public class ParameterDisplayAntlrParser : Parser
{
    /// <summary>
    /// Display names indexed by token type: each constant below equals its name's position here, so
    /// ADD is 14 and tokenNames[14] is "ADD". The quoted entries at 29 to 37 are the keyword
    /// literals that the T__ constants and the bare numbers in the rule switches refer to. Error
    /// messages get their names from this array through TokenNames, so its order must match the
    /// token types the token stream delivers.
    /// </summary>
    public static readonly string[] tokenNames = new string[] {
        "<invalid>", "<EOR>", "<DOWN>", "<UP>", "BITWISE_OR", "BITWISE_AND", "XOR", 
        "EQ", "NEQ", "GT", "LT", "GTE", "LTE", "ASSIGN", "ADD", "SUBTRACT", "MULTIPLY", 
        "DIVIDE", "MODULUS", "SHIFT_LEFT", "SHIFT_RIGHT", "LPAREN", "RPAREN", "SEMI", 
        "INT", "HEX", "STRING", "COMMENT", "WS", "'driveDescription'", "'CURRENT'", 
        "'MAX'", "'MIN'", "'BOUNDARY'", "'SYMBOL'", "'ABS'", "'LOOKUP'", "'DRIVE_CODE'"
    };
    /// <summary>
    /// Token type constants that the rules compare with input.LA(1). No rule here consumes EQ
    /// through LTE, ASSIGN or SEMI, so a token of those types stops every operator loop and is left
    /// in the stream.
    /// </summary>
    public const int ADD = 14;
    public const int LT = 10;
    public const int SEMI = 23;
    public const int ASSIGN = 13;
    public const int SUBTRACT = 15;
    public const int INT = 24;
    public const int COMMENT = 27;
    public const int DIVIDE = 17;
    /// <summary>
    /// T__29 to T__37 are the keyword tokens listed in tokenNames: 29 'driveDescription', 30
    /// CURRENT, 31 MAX, 32 MIN, 33 BOUNDARY, 34 SYMBOL, 35 ABS, 36 LOOKUP and 37 DRIVE_CODE; the
    /// rule switches and Match calls use these raw numbers.
    /// </summary>
    public const int T__37 = 37;
    public const int T__33 = 33;
    public const int T__34 = 34;
    public const int T__35 = 35;
    public const int T__36 = 36;
    public const int WS = 28;
    /// <summary>
    /// End-of-input type that LA returns once the stream is exhausted. It matches no case in
    /// output()'s first decision, so empty input ends in NoViableAltException and leaves o null.
    /// </summary>
    public const int EOF = -1;
    public const int T__30 = 30;
    public const int T__31 = 31;
    public const int T__32 = 32;
    public const int MODULUS = 18;
    public const int LPAREN = 21;
    public const int BITWISE_OR = 4;
    public const int BITWISE_AND = 5;
    public const int SHIFT_LEFT = 19;
    public const int RPAREN = 22;
    public const int EQ = 7;
    public const int GT = 9;
    public const int SHIFT_RIGHT = 20;
    public const int T__29 = 29;
    public const int GTE = 11;
    public const int STRING = 26;
    public const int XOR = 6;
    public const int MULTIPLY = 16;
    public const int HEX = 25;
    public const int NEQ = 8;
    public const int LTE = 12;

    /// <summary>
    /// Creates a parser with fresh recognizer state. The evaluator still has to be set with
    /// SetEvaluator before parsing any input that uses keywords.
    /// </summary>
    public ParameterDisplayAntlrParser( ITokenStream input )
    	: this(input, new RecognizerSharedState())
    {
    }

    /// <summary>
    /// Builds the AST nodes that each rule attaches. It defaults to CommonTreeAdaptor and every
    /// rule reads it, so a replacement set through TreeAdaptor must be in place before parsing
    /// starts.
    /// </summary>
    protected ITreeAdaptor adaptor = new CommonTreeAdaptor();

    public ITreeAdaptor TreeAdaptor
    {
        get { return this.adaptor; }
        set { this.adaptor = value; }
    }

    /// <summary>
    /// Lets the runtime's error reporting turn numeric token types into readable names in its
    /// messages.
    /// </summary>
    public override string[] TokenNames {
		get { return ParameterDisplayAntlrParser.tokenNames; }
    }

    /// <summary>
    /// Grammar source name that the runtime reports; parsing does not read it.
    /// </summary>
    public override string GrammarFileName {
		get { return "E:\\SRC\\IxviVelStudio1\\src\\TalleVex\\ParameterDisplayAntlr.g"; }
    }


    	/// <summary>
    	/// Source of every drive- and parameter-dependent value: driveDescription, CURRENT, MAX,
    	/// MIN, BOUNDARY, SYMBOL, ABS, DRIVE_CODE and LOOKUP all call into it, while plain INT, HEX
    	/// and arithmetic do not. It starts null, so those rules need SetEvaluator first. A null
    	/// here raises NullReferenceException, which is not a RecognitionException and so passes
    	/// through the rules' handlers.
    	/// </summary>
    	private IParamFormatEvaluator evaluator;
        	    	
    	/// <summary>
    	/// Replaces the evaluator used by every later rule call. Nothing is cached between matches,
    	/// so each keyword fetches its value again from whichever evaluator is set at that moment.
    	/// </summary>
    	public void SetEvaluator(IParamFormatEvaluator e)
    	{
    		this.evaluator = e;
    	}

    	private void DebugInfo(string s)
    	{
    	}



    /// <summary>
    /// The state object holds the follow-set stack that PushFollow and state._fsp-- maintain around
    /// every nested rule call, along with the runtime's error-recovery flags.
    /// </summary>
    public ParameterDisplayAntlrParser( ITokenStream input, RecognizerSharedState state ) 
        : base(input, state)
    {
        this.InitializeCyclicDFAs();

    }
    

    /// <summary>
    /// Result of output(). o holds a boxed int for a numeric expression, or a string for
    /// driveDescription and LOOKUP, and Tree holds the AST for the matched span. o stays null when
    /// the first token fits none of the three alternatives.
    /// </summary>
    public class output_return : ParserRuleReturnScope<IToken>
    {
        public object o;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "output"
    public ParameterDisplayAntlrParser.output_return output()
    {   
        // Top-level rule and the usual entry point. The first token alone decides whether retval.o
        // receives a numeric value, the drive description or a looked-up string.
        ParameterDisplayAntlrParser.output_return retval = new ParameterDisplayAntlrParser.output_return();
        // Start is recorded before any token is consumed, so that both the error node and the
        // token boundaries cover the rule's whole span.
        retval.Start = input.LT(1);

        object root_0 = null;

        ParameterDisplayAntlrParser.numeric_return numeric2 = default(ParameterDisplayAntlrParser.numeric_return);

        ParameterDisplayAntlrParser.driveDescription_return driveDescription4 = default(ParameterDisplayAntlrParser.driveDescription_return);

        ParameterDisplayAntlrParser.lookup_return lookup7 = default(ParameterDisplayAntlrParser.lookup_return);


        try 
    	{
            // One token of lookahead chooses the alternative. Anything that can begin a numeric
            // atom (INT, HEX, LPAREN, STRING, CURRENT, MAX, MIN, BOUNDARY, SYMBOL, ABS or
            // DRIVE_CODE) selects numeric, while 'driveDescription' selects alternative 2 and
            // LOOKUP selects alternative 3. Neither LOOKUP nor 'driveDescription' can start an
            // atom, so they appear only as the whole input, never inside an expression.
            int alt3 = 3;
            switch ( input.LA(1) ) 
            {
            case INT:
            case HEX:
            case LPAREN:
            case STRING:
            case 30:
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 37:
            	{
                alt3 = 1;
                }
                break;
            case 29:
            	{
                alt3 = 2;
                }
                break;
            case 36:
            	{
                alt3 = 3;
                }
                break;
            	default:
                        // Any other first token, EOF included, lands in the catch below and leaves
                        // o null.
                        throw new NoViableAltException("", 1, 0, input);
            }

            switch (alt3) 
            {
                case 1 :
                    {
                    	// Nil makes a flat list root. Children are appended to it, and
                    	// RulePostProcessing later collapses it to its single child when there is
                    	// only one.
                    	root_0 = (object)adaptor.Nil();

                    	// PushFollow records what may follow this call, for error recovery. The
                    	// state._fsp-- right after the call must stay paired with it, or later
                    	// recovery would read the wrong follow set.
                    	PushFollow(FOLLOW_numeric_in_output284);
                    	numeric2 = numeric();
                    	// The called rule catches its own RecognitionException, so this pop still
                    	// runs when the callee hit a syntax error.
                    	state._fsp--;

                    	adaptor.AddChild(root_0, numeric2.Tree);
                    	// The int result is boxed into o; for example, input 2 + 3 * 4 yields o =
                    	// 14.
                    	retval.o = (numeric2 != null ? numeric2.value : (int?) 0);
                    	DebugInfo("numeric " + (numeric2 != null ? numeric2.value : (int?) 0));
                    }
                    break;
                case 2 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	PushFollow(FOLLOW_driveDescription_in_output296);
                    	driveDescription4 = driveDescription();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, driveDescription4.Tree);
                    	// o becomes the evaluator's DriveDescription string. The keyword takes no
                    	// arguments and cannot be combined with anything else.
                    	retval.o = (driveDescription4 != null ? driveDescription4.desc : null);
                    }
                    break;
                case 3 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	PushFollow(FOLLOW_lookup_in_output308);
                    	lookup7 = lookup();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, lookup7.Tree);
                    	// o becomes the string that the evaluator's Lookup returns for the
                    	// computed key.
                    	retval.o = (lookup7 != null ? lookup7.value : null);
                    }
                    break;
            
            }
            // output() does not require end of input after its alternative. Trailing tokens that
            // no rule consumes, such as the second shift in 1 << 2 << 3, stay unread, and Stop
            // marks the last token actually consumed.
            retval.Stop = input.LT(-1);

            // RulePostProcessing turns the nil list root into the final tree, and
            // SetTokenBoundaries ties that tree to the Start..Stop token range.
            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            // On a syntax error the rule reports it, lets Recover skip tokens until it reaches a
            // point where parsing can resume, and returns an error node as its tree. The semantic
            // value keeps whatever had been assigned before the failure, which for o is still
            // null.
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    // $ANTLR start "driveDescription"

    public class driveDescription_return : ParserRuleReturnScope<IToken>
    {
        /// <summary>
        /// Description text read from the evaluator; it stays null if the keyword does not match.
        /// </summary>
        public string desc;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };
    /// <summary>
    /// Matches the 'driveDescription' keyword (type 29), which takes no arguments, and returns
    /// evaluator.DriveDescription. Within this parser only output() calls it.
    /// </summary>
    public ParameterDisplayAntlrParser.driveDescription_return driveDescription()
    {   
        ParameterDisplayAntlrParser.driveDescription_return retval = new ParameterDisplayAntlrParser.driveDescription_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken string_literal11 = null;
        object string_literal11_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	// Match consumes the keyword. If the current token is something else, the runtime
            	// either recovers inline or throws a RecognitionException that the catch below
            	// handles.
            	string_literal11=(IToken)Match(input,29,FOLLOW_29_in_driveDescription326); 
            	string_literal11_tree = (object)adaptor.Create(string_literal11);
            	adaptor.AddChild(root_0, string_literal11_tree);

            	// The evaluator is read only after the match succeeds, so input that fails here
            	// never consults it.
            	retval.desc =  evaluator.DriveDescription;
            	DebugInfo("description ");

            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Int result of a complete numeric expression, used by output(), by ABS(...), by a
    /// parenthesised atom and by LOOKUP(...).
    /// </summary>
    public class numeric_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric"
    public ParameterDisplayAntlrParser.numeric_return numeric()
    {   
        // Expression entry point: it delegates to numeric_or, the loosest level, and passes the
        // value up unchanged. Every nested expression, such as the inside of ABS(...) or of
        // parentheses, re-enters the full precedence chain here.
        ParameterDisplayAntlrParser.numeric_return retval = new ParameterDisplayAntlrParser.numeric_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        ParameterDisplayAntlrParser.numeric_or_return numeric_or12 = default(ParameterDisplayAntlrParser.numeric_or_return);



        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_or_in_numeric347);
            	numeric_or12 = numeric_or();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_or12.Tree);
            	// The value passes through unchanged, so callers have a single rule to name for a
            	// complete expression.
            	retval.value =  (numeric_or12 != null ? numeric_or12.value : 0);
            	DebugInfo("numeric " + (numeric_or12 != null ? numeric_or12.value : (int?) 0));

            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Running result of an OR chain. It starts as the first operand and accumulates each further
    /// operand.
    /// </summary>
    public class numeric_or_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric_or"
    public ParameterDisplayAntlrParser.numeric_or_return numeric_or()
    {   
        // Parses numeric_xor ( '|' numeric_xor )* and folds the operands left to right with
        // bitwise OR: 1 | 2 | 4 gives 1, then 3, then 7. XOR binds tighter, so 1 | 3 ^ 2 is 1 | (3
        // ^ 2) = 1 | 1 = 1.
        ParameterDisplayAntlrParser.numeric_or_return retval = new ParameterDisplayAntlrParser.numeric_or_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken BITWISE_OR14 = null;
        ParameterDisplayAntlrParser.numeric_xor_return numeric_xor13 = default(ParameterDisplayAntlrParser.numeric_xor_return);

        ParameterDisplayAntlrParser.numeric_xor_return numeric_xor15 = default(ParameterDisplayAntlrParser.numeric_xor_return);


        object BITWISE_OR14_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_xor_in_numeric_or369);
            	numeric_xor13 = numeric_xor();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_xor13.Tree);
            	// The first operand seeds the accumulator. With no '|' following, the rule returns
            	// it unchanged, so a lone 7 reaches output() as 7 through every level.
            	retval.value = (numeric_xor13 != null ? numeric_xor13.value : 0);
            	// The loop runs while the next token is BITWISE_OR. Any other token, such as EOF
            	// or a closing parenthesis, ends the loop without being consumed, so the caller
            	// can match it.
            	do 
            	{
            	    int alt4 = 2;
            	    int LA4_0 = input.LA(1);
            	    
            	    if ( (LA4_0 == BITWISE_OR) )
            	    {
            	        alt4 = 1;
            	    }


            	    switch (alt4) 
            		{
            			case 1 :
            			    {
            			    	// The operator token is kept in the flat tree between its
            			    	// operands. The AST for 1 | 2 is therefore a sequence of three
            			    	// nodes, not a subtree rooted at the operator.
            			    	BITWISE_OR14=(IToken)Match(input,BITWISE_OR,FOLLOW_BITWISE_OR_in_numeric_or377); 
            			    		BITWISE_OR14_tree = (object)adaptor.Create(BITWISE_OR14);
            			    		adaptor.AddChild(root_0, BITWISE_OR14_tree);

            			    	PushFollow(FOLLOW_numeric_xor_in_numeric_or381);
            			    	numeric_xor15 = numeric_xor();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_xor15.Tree);
            			    	// The compound assignment keeps the left-to-right fold in
            			    	// retval.value, not in the first operand's result object.
            			    	retval.value |= (numeric_xor15 != null ? numeric_xor15.value : 0);
            			    	DebugInfo("num or " + retval.value + " (" + (numeric_xor13 != null ? numeric_xor13.value : (int?) 0) + " | " + (numeric_xor15 != null ? numeric_xor15.value : (int?) 0) + ")");

            			    }
            			    break;

            			// goto is the only way out of the do-while(true); the empty statement
            			// after the label gives the label a statement to mark.
            			default:
            			    goto loop4;
            	    }
            	} while (true);

            	loop4:
            		;	// Stops C# compiler whinging that label 'loop4' has no statements



            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Running result of an XOR chain, seeded by the first AND-level operand.
    /// </summary>
    public class numeric_xor_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric_xor"
    public ParameterDisplayAntlrParser.numeric_xor_return numeric_xor()
    {   
        // Parses numeric_and ( '^' numeric_and )* with the same left fold, using exclusive OR: 6 ^
        // 3 ^ 1 gives 5, then 4. AND binds tighter, so 6 ^ 3 & 1 is 6 ^ (3 & 1) = 6 ^ 1 = 7.
        ParameterDisplayAntlrParser.numeric_xor_return retval = new ParameterDisplayAntlrParser.numeric_xor_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken XOR17 = null;
        ParameterDisplayAntlrParser.numeric_and_return numeric_and16 = default(ParameterDisplayAntlrParser.numeric_and_return);

        ParameterDisplayAntlrParser.numeric_and_return numeric_and18 = default(ParameterDisplayAntlrParser.numeric_and_return);


        object XOR17_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_and_in_numeric_xor410);
            	numeric_and16 = numeric_and();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_and16.Tree);
            	retval.value = (numeric_and16 != null ? numeric_and16.value : 0);
            	// The loop repeats only while XOR comes next; the first other token leaves it
            	// unconsumed for the OR level above.
            	do 
            	{
            	    int alt5 = 2;
            	    int LA5_0 = input.LA(1);
            	    
            	    if ( (LA5_0 == XOR) )
            	    {
            	        alt5 = 1;
            	    }


            	    switch (alt5) 
            		{
            			case 1 :
            			    {
            			    	XOR17=(IToken)Match(input,XOR,FOLLOW_XOR_in_numeric_xor416); 
            			    		XOR17_tree = (object)adaptor.Create(XOR17);
            			    		adaptor.AddChild(root_0, XOR17_tree);

            			    	PushFollow(FOLLOW_numeric_and_in_numeric_xor420);
            			    	numeric_and18 = numeric_and();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_and18.Tree);
            			    	// Each further operand is XORed into the accumulated value, so an
            			    	// operand that appears twice cancels: 5 ^ 3 ^ 3 gives 5.
            			    	retval.value ^= (numeric_and18 != null ? numeric_and18.value : 0);
            			    	DebugInfo("num xor " + retval.value + " (" + (numeric_and16 != null ? numeric_and16.value : (int?) 0) + " ^ " + (numeric_and18 != null ? numeric_and18.value : (int?) 0) + ")");

            			    }
            			    break;

            			default:
            			    goto loop5;
            	    }
            	} while (true);

            	loop5:
            		;	// Stops C# compiler whinging that label 'loop5' has no statements



            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Running result of an AND chain, seeded by the first shift-level operand.
    /// </summary>
    public class numeric_and_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric_and"
    public ParameterDisplayAntlrParser.numeric_and_return numeric_and()
    {   
        // Parses numeric_shift ( '&' numeric_shift )* and folds with bitwise AND: 15 & 6 & 3 gives
        // 6, then 2. Shifts bind tighter, so 12 & 1 << 2 is 12 & 4 = 4.
        ParameterDisplayAntlrParser.numeric_and_return retval = new ParameterDisplayAntlrParser.numeric_and_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken BITWISE_AND20 = null;
        ParameterDisplayAntlrParser.numeric_shift_return numeric_shift19 = default(ParameterDisplayAntlrParser.numeric_shift_return);

        ParameterDisplayAntlrParser.numeric_shift_return numeric_shift21 = default(ParameterDisplayAntlrParser.numeric_shift_return);


        object BITWISE_AND20_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_shift_in_numeric_and447);
            	numeric_shift19 = numeric_shift();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_shift19.Tree);
            	retval.value = (numeric_shift19 != null ? numeric_shift19.value : 0);
            	DebugInfo("num and " + retval.value);
            	// The loop exits on the first token that is not BITWISE_AND, including XOR and
            	// '|', which the levels above then handle.
            	do 
            	{
            	    int alt6 = 2;
            	    int LA6_0 = input.LA(1);
            	    
            	    if ( (LA6_0 == BITWISE_AND) )
            	    {
            	        alt6 = 1;
            	    }


            	    switch (alt6) 
            		{
            			case 1 :
            			    {
            			    	BITWISE_AND20=(IToken)Match(input,BITWISE_AND,FOLLOW_BITWISE_AND_in_numeric_and454); 
            			    		BITWISE_AND20_tree = (object)adaptor.Create(BITWISE_AND20);
            			    		adaptor.AddChild(root_0, BITWISE_AND20_tree);

            			    	PushFollow(FOLLOW_numeric_shift_in_numeric_and458);
            			    	numeric_shift21 = numeric_shift();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_shift21.Tree);
            			    	// ANDing in 0, for example from an operand whose rule failed,
            			    	// clears the whole result: 15 & 0 gives 0.
            			    	retval.value &= (numeric_shift21 != null ? numeric_shift21.value : 0);
            			    	DebugInfo("num and " + retval.value + " (" + (numeric_shift19 != null ? numeric_shift19.value : (int?) 0) + " & " + (numeric_shift21 != null ? numeric_shift21.value : (int?) 0) + ")");

            			    }
            			    break;

            			default:
            			    goto loop6;
            	    }
            	} while (true);

            	loop6:
            		;	// Stops C# compiler whinging that label 'loop6' has no statements



            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Result of the shift level: the left operand, shifted once if a shift operator follows.
    /// </summary>
    public class numeric_shift_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric_shift"
    public ParameterDisplayAntlrParser.numeric_shift_return numeric_shift()
    {   
        // Unlike the other binary levels this one has no loop: it takes numeric_add_sub,
        // optionally followed by a single << or >> and another numeric_add_sub. So 1 << 2 << 3
        // stops after 1 << 2 = 4, and no caller consumes the second shift.
        ParameterDisplayAntlrParser.numeric_shift_return retval = new ParameterDisplayAntlrParser.numeric_shift_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken SHIFT_LEFT23 = null;
        IToken SHIFT_RIGHT25 = null;
        ParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub22 = default(ParameterDisplayAntlrParser.numeric_add_sub_return);

        ParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub24 = default(ParameterDisplayAntlrParser.numeric_add_sub_return);

        ParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub26 = default(ParameterDisplayAntlrParser.numeric_add_sub_return);


        object SHIFT_LEFT23_tree=null;
        object SHIFT_RIGHT25_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift483);
            	numeric_add_sub22 = numeric_add_sub();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_add_sub22.Tree);
            	retval.value = (numeric_add_sub22 != null ? numeric_add_sub22.value : 0);
            	// alt7 stays 3 for any token other than SHIFT_LEFT or SHIFT_RIGHT, and the switch
            	// has no case 3, so the left operand's value is returned as it stands.
            	int alt7 = 3;
            	int LA7_0 = input.LA(1);
            	
            	if ( (LA7_0 == SHIFT_LEFT) )
            	{
            	    alt7 = 1;
            	}
            	else if ( (LA7_0 == SHIFT_RIGHT) )
            	{
            	    alt7 = 2;
            	}


            	switch (alt7) 
            	{
            		case 1 :
            		    {
            		    	SHIFT_LEFT23=(IToken)Match(input,SHIFT_LEFT,FOLLOW_SHIFT_LEFT_in_numeric_shift489); 
            		    		SHIFT_LEFT23_tree = (object)adaptor.Create(SHIFT_LEFT23);
            		    		adaptor.AddChild(root_0, SHIFT_LEFT23_tree);

            		    	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift493);
            		    	numeric_add_sub24 = numeric_add_sub();
            		    	state._fsp--;

            		    	adaptor.AddChild(root_0, numeric_add_sub24.Tree);
            		    	// C# masks an int shift count to its low five bits, so 1 << 33
            		    	// evaluates as 1 << 1 = 2, and a negative count is masked the same
            		    	// way. Addition binds tighter, so 1 << 1 + 2 is 1 << 3 = 8.
            		    	retval.value <<= (numeric_add_sub24 != null ? numeric_add_sub24.value : 0);
            		    	DebugInfo("num shift " + retval.value + " (" + (numeric_add_sub22 != null ? numeric_add_sub22.value : (int?) 0) + " << " + (numeric_add_sub24 != null ? numeric_add_sub24.value : (int?) 0) + ")");

            		    }
            		    break;
            		case 2 :
            		    {
            		    	SHIFT_RIGHT25=(IToken)Match(input,SHIFT_RIGHT,FOLLOW_SHIFT_RIGHT_in_numeric_shift505); 
            		    		SHIFT_RIGHT25_tree = (object)adaptor.Create(SHIFT_RIGHT25);
            		    		adaptor.AddChild(root_0, SHIFT_RIGHT25_tree);

            		    	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift509);
            		    	numeric_add_sub26 = numeric_add_sub();
            		    	state._fsp--;

            		    	adaptor.AddChild(root_0, numeric_add_sub26.Tree);
            		    	// >> on int is arithmetic: the sign bit is copied in, so -8 >> 1 is -4
            		    	// while 8 >> 1 is 4, and the count is masked to five bits as with <<.
            		    	retval.value >>= (numeric_add_sub26 != null ? numeric_add_sub26.value : 0);
            		    	DebugInfo("num shift " + retval.value + " (" + (numeric_add_sub22 != null ? numeric_add_sub22.value : (int?) 0) + " >> " + (numeric_add_sub26 != null ? numeric_add_sub26.value : (int?) 0) + ")");

            		    }
            		    break;

            	}



            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Running result of an add/subtract chain, seeded by the first multiplicative operand.
    /// </summary>
    public class numeric_add_sub_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric_add_sub"
    public ParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub()
    {   
        // Parses numeric_mult_div ( ('+'|'-') numeric_mult_div )* and folds left to right, so 10 -
        // 3 - 2 is (10 - 3) - 2 = 5, not 10 - (3 - 2) = 9. Multiplication binds tighter, so 2 + 3
        // * 4 gives 2 + 12 = 14.
        ParameterDisplayAntlrParser.numeric_add_sub_return retval = new ParameterDisplayAntlrParser.numeric_add_sub_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken ADD28 = null;
        IToken SUBTRACT30 = null;
        ParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div27 = default(ParameterDisplayAntlrParser.numeric_mult_div_return);

        ParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div29 = default(ParameterDisplayAntlrParser.numeric_mult_div_return);

        ParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div31 = default(ParameterDisplayAntlrParser.numeric_mult_div_return);


        object ADD28_tree=null;
        object SUBTRACT30_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub539);
            	numeric_mult_div27 = numeric_mult_div();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_mult_div27.Tree);
            	retval.value = (numeric_mult_div27 != null ? numeric_mult_div27.value : 0);
            	do 
            	{
            	    // alt8 stays 3 when neither ADD nor SUBTRACT follows, which reaches default
            	    // and leaves the loop.
            	    int alt8 = 3;
            	    int LA8_0 = input.LA(1);
            	    
            	    if ( (LA8_0 == ADD) )
            	    {
            	        alt8 = 1;
            	    }
            	    else if ( (LA8_0 == SUBTRACT) )
            	    {
            	        alt8 = 2;
            	    }


            	    switch (alt8) 
            		{
            			case 1 :
            			    {
            			    	ADD28=(IToken)Match(input,ADD,FOLLOW_ADD_in_numeric_add_sub545); 
            			    		ADD28_tree = (object)adaptor.Create(ADD28);
            			    		adaptor.AddChild(root_0, ADD28_tree);

            			    	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub549);
            			    	numeric_mult_div29 = numeric_mult_div();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_mult_div29.Tree);
            			    	// Plus and minus can alternate freely in one chain, and each step
            			    	// applies to the total so far: 1 + 2 - 4 gives 3, then -1.
            			    	retval.value += (numeric_mult_div29 != null ? numeric_mult_div29.value : 0);
            			    	DebugInfo("num add " + retval.value + " (" + (numeric_mult_div27 != null ? numeric_mult_div27.value : (int?) 0) + " + " + (numeric_mult_div29 != null ? numeric_mult_div29.value : (int?) 0) + ")");

            			    }
            			    break;
            			case 2 :
            			    {
            			    	SUBTRACT30=(IToken)Match(input,SUBTRACT,FOLLOW_SUBTRACT_in_numeric_add_sub558); 
            			    		SUBTRACT30_tree = (object)adaptor.Create(SUBTRACT30);
            			    		adaptor.AddChild(root_0, SUBTRACT30_tree);

            			    	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub562);
            			    	numeric_mult_div31 = numeric_mult_div();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_mult_div31.Tree);
            			    	// A minus here is always binary. The first operand is parsed by
            			    	// numeric_mult_div before this loop is entered, so a minus never
            			    	// reaches this code as the first token.
            			    	retval.value -= (numeric_mult_div31 != null ? numeric_mult_div31.value : 0);
            			    	DebugInfo("num sub " + retval.value + " (" + (numeric_mult_div27 != null ? numeric_mult_div27.value : (int?) 0) + " - " + (numeric_mult_div31 != null ? numeric_mult_div31.value : (int?) 0) + ")");

            			    }
            			    break;

            			default:
            			    goto loop8;
            	    }
            	} while (true);

            	loop8:
            		;	// Stops C# compiler whinging that label 'loop8' has no statements



            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Running result of a multiply/divide/modulus chain, seeded by the first atom.
    /// </summary>
    public class numeric_mult_div_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numeric_mult_div"
    public ParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div()
    {   
        // Parses numericAtom ( ('*'|'/'|'%') numericAtom )* with a left fold, so 20 / 2 * 5 is (20
        // / 2) * 5 = 50. Each operand is an atom: a literal, a keyword call or a parenthesised
        // expression.
        ParameterDisplayAntlrParser.numeric_mult_div_return retval = new ParameterDisplayAntlrParser.numeric_mult_div_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken MULTIPLY33 = null;
        IToken DIVIDE35 = null;
        IToken MODULUS37 = null;
        ParameterDisplayAntlrParser.numericAtom_return numericAtom32 = default(ParameterDisplayAntlrParser.numericAtom_return);

        ParameterDisplayAntlrParser.numericAtom_return numericAtom34 = default(ParameterDisplayAntlrParser.numericAtom_return);

        ParameterDisplayAntlrParser.numericAtom_return numericAtom36 = default(ParameterDisplayAntlrParser.numericAtom_return);

        ParameterDisplayAntlrParser.numericAtom_return numericAtom38 = default(ParameterDisplayAntlrParser.numericAtom_return);


        object MULTIPLY33_tree=null;
        object DIVIDE35_tree=null;
        object MODULUS37_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div592);
            	numericAtom32 = numericAtom();
            	state._fsp--;

            	adaptor.AddChild(root_0, numericAtom32.Tree);
            	retval.value = (numericAtom32 != null ? numericAtom32.value : 0);
            	do 
            	{
            	    // alt9 starts at 4, which has no case, so any token other than the three
            	    // operators exits the loop through default.
            	    int alt9 = 4;
            	    switch ( input.LA(1) ) 
            	    {
            	    case MULTIPLY:
            	    	{
            	        alt9 = 1;
            	        }
            	        break;
            	    case DIVIDE:
            	    	{
            	        alt9 = 2;
            	        }
            	        break;
            	    case MODULUS:
            	    	{
            	        alt9 = 3;
            	        }
            	        break;
            	    
            	    }

            	    switch (alt9) 
            		{
            			case 1 :
            			    {
            			    	MULTIPLY33=(IToken)Match(input,MULTIPLY,FOLLOW_MULTIPLY_in_numeric_mult_div598); 
            			    		MULTIPLY33_tree = (object)adaptor.Create(MULTIPLY33);
            			    		adaptor.AddChild(root_0, MULTIPLY33_tree);

            			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div602);
            			    	numericAtom34 = numericAtom();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numericAtom34.Tree);
            			    	// Each product replaces the running value, and later operators act
            			    	// on it: 2 * 3 % 4 is 6 % 4 = 2.
            			    	retval.value *= (numericAtom34 != null ? numericAtom34.value : 0);
            			    	DebugInfo("num mdm " + retval.value + " (" + (numericAtom32 != null ? numericAtom32.value : (int?) 0) + " * " + (numericAtom34 != null ? numericAtom34.value : (int?) 0) + ")");

            			    }
            			    break;
            			case 2 :
            			    {
            			    	DIVIDE35=(IToken)Match(input,DIVIDE,FOLLOW_DIVIDE_in_numeric_mult_div611); 
            			    		DIVIDE35_tree = (object)adaptor.Create(DIVIDE35);
            			    		adaptor.AddChild(root_0, DIVIDE35_tree);

            			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div615);
            			    	numericAtom36 = numericAtom();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numericAtom36.Tree);
            			    	// Integer division truncates toward zero: 7 / 2 is 3 and -7 / 2 is
            			    	// -3. A zero divisor throws DivideByZeroException, which is not a
            			    	// RecognitionException and so is not caught by this rule.
            			    	retval.value /= (numericAtom36 != null ? numericAtom36.value : 0);
            			    	DebugInfo("num mdm " + retval.value + " (" + (numericAtom32 != null ? numericAtom32.value : (int?) 0) + " / " + (numericAtom36 != null ? numericAtom36.value : (int?) 0) + ")");

            			    }
            			    break;
            			case 3 :
            			    {
            			    	MODULUS37=(IToken)Match(input,MODULUS,FOLLOW_MODULUS_in_numeric_mult_div624); 
            			    		MODULUS37_tree = (object)adaptor.Create(MODULUS37);
            			    		adaptor.AddChild(root_0, MODULUS37_tree);

            			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div628);
            			    	numericAtom38 = numericAtom();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numericAtom38.Tree);
            			    	// The remainder takes the sign of the dividend: -7 % 3 is -1 and 7
            			    	// % -3 is 1. A zero divisor throws, as with division.
            			    	retval.value %= (numericAtom38 != null ? numericAtom38.value : 0);
            			    	DebugInfo("num mdm " + retval.value + " (" + (numericAtom32 != null ? numericAtom32.value : (int?) 0) + " %% " + (numericAtom38 != null ? numericAtom38.value : (int?) 0) + ")");

            			    }
            			    break;

            			default:
            			    goto loop9;
            	    }
            	} while (true);

            	loop9:
            		;	// Stops C# compiler whinging that label 'loop9' has no statements



            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Value of one operand. It stays at the default 0 for a STRING atom and when the rule fails
    /// before assigning it.
    /// </summary>
    public class numericAtom_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "numericAtom"
    public ParameterDisplayAntlrParser.numericAtom_return numericAtom()
    {   
        // Matches one operand: an INT or HEX literal, one of the keyword calls CURRENT, MAX, MIN,
        // BOUNDARY or SYMBOL with a literal INT argument, ABS around a full expression,
        // DRIVE_CODE, a parenthesised expression, or a STRING.
        ParameterDisplayAntlrParser.numericAtom_return retval = new ParameterDisplayAntlrParser.numericAtom_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken INT39 = null;
        IToken HEX40 = null;
        IToken string_literal41 = null;
        IToken LPAREN42 = null;
        IToken INT43 = null;
        IToken RPAREN44 = null;
        IToken string_literal45 = null;
        IToken LPAREN46 = null;
        IToken INT47 = null;
        IToken RPAREN48 = null;
        IToken string_literal49 = null;
        IToken LPAREN50 = null;
        IToken INT51 = null;
        IToken RPAREN52 = null;
        IToken string_literal53 = null;
        IToken LPAREN54 = null;
        IToken INT55 = null;
        IToken RPAREN56 = null;
        IToken string_literal57 = null;
        IToken LPAREN58 = null;
        IToken INT59 = null;
        IToken RPAREN60 = null;
        IToken string_literal61 = null;
        IToken LPAREN62 = null;
        IToken RPAREN64 = null;
        IToken LPAREN70 = null;
        IToken RPAREN72 = null;
        IToken STRING74 = null;
        ParameterDisplayAntlrParser.numeric_return numeric67 = default(ParameterDisplayAntlrParser.numeric_return);

        ParameterDisplayAntlrParser.driveCode_return driveCode69 = default(ParameterDisplayAntlrParser.driveCode_return);

        ParameterDisplayAntlrParser.numeric_return numeric71 = default(ParameterDisplayAntlrParser.numeric_return);


        object INT39_tree=null;
        object HEX40_tree=null;
        object string_literal41_tree=null;
        object LPAREN42_tree=null;
        object INT43_tree=null;
        object RPAREN44_tree=null;
        object string_literal45_tree=null;
        object LPAREN46_tree=null;
        object INT47_tree=null;
        object RPAREN48_tree=null;
        object string_literal49_tree=null;
        object LPAREN50_tree=null;
        object INT51_tree=null;
        object RPAREN52_tree=null;
        object string_literal53_tree=null;
        object LPAREN54_tree=null;
        object INT55_tree=null;
        object RPAREN56_tree=null;
        object string_literal57_tree=null;
        object LPAREN58_tree=null;
        object INT59_tree=null;
        object RPAREN60_tree=null;
        object string_literal61_tree=null;
        object LPAREN62_tree=null;
        object RPAREN64_tree=null;
        object STRING74_tree=null;

        try 
    	{
            // One token picks among the eleven alternatives, numbered in the order of the switch
            // below. SUBTRACT is not a case, so an expression that begins with a minus, as in -5,
            // ends in NoViableAltException.
            int alt10 = 11;
            switch ( input.LA(1) ) 
            {
            case INT:
            	{
                alt10 = 1;
                }
                break;
            case HEX:
            	{
                alt10 = 2;
                }
                break;
            case 30:
            	{
                alt10 = 3;
                }
                break;
            case 31:
            	{
                alt10 = 4;
                }
                break;
            case 32:
            	{
                alt10 = 5;
                }
                break;
            case 33:
            	{
                alt10 = 6;
                }
                break;
            case 34:
            	{
                alt10 = 7;
                }
                break;
            case 35:
            	{
                alt10 = 8;
                }
                break;
            case 37:
                {
                    alt10 = 9;
                    }
                    break;
            case LPAREN:
                {
                    alt10 = 10;
                    }
                    break;
            case STRING:
            	{
                alt10 = 11;
                }
                break;
            	default:
                        // No operand can start with this token, for example RPAREN or a second
                        // operator as in 2 + ). The exception is caught below, so value stays 0
                        // and the enclosing operator uses that 0.
                        throw new NoViableAltException("", 8, 0, input);
            }

            switch (alt10) 
            {
                case 1 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	INT39=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom664); 
                    		INT39_tree = (object)adaptor.Create(INT39);
                    		adaptor.AddChild(root_0, INT39_tree);

                    	// The INT text is converted with int.Parse. Text too large for int makes
                    	// int.Parse throw OverflowException, which this rule does not catch.
                    	retval.value =  (INT39 != null ? int.Parse(INT39.Text) : 0);
                    	DebugInfo("INT " + (INT39 != null ? INT39.Text : null));

                    }
                    break;
                case 2 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	HEX40=(IToken)Match(input,HEX,FOLLOW_HEX_in_numericAtom674); 
                    		HEX40_tree = (object)adaptor.Create(HEX40);
                    		adaptor.AddChild(root_0, HEX40_tree);

                    	// The whole HEX token text is handed to TalleVex.ParseHexValue for
                    	// conversion to an int.
                    	retval.value =  TalleVex.ParseHexValue((HEX40 != null ? HEX40.Text : null));
                    	DebugInfo("HEX " + (HEX40 != null ? HEX40.Text : null));

                    }
                    break;
                case 3 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// CURRENT, MAX, MIN, BOUNDARY and SYMBOL all require exactly KEYWORD ( INT
                    	// ). The argument must be one literal integer, not an expression, so
                    	// CURRENT(1+1) fails at the RPAREN match when it meets '+'.
                    	string_literal41=(IToken)Match(input,30,FOLLOW_30_in_numericAtom681); 
                    	string_literal41_tree = (object)adaptor.Create(string_literal41);
                    	adaptor.AddChild(root_0, string_literal41_tree);

                    	LPAREN42=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom683); 
                    		LPAREN42_tree = (object)adaptor.Create(LPAREN42);
                    		adaptor.AddChild(root_0, LPAREN42_tree);

                    	INT43=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom687); 
                    		INT43_tree = (object)adaptor.Create(INT43);
                    		adaptor.AddChild(root_0, INT43_tree);

                    	RPAREN44=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom689); 
                    		RPAREN44_tree = (object)adaptor.Create(RPAREN44);
                    		adaptor.AddChild(root_0, RPAREN44_tree);

                    	// The parsed INT becomes the argument to evaluator.GetCurrentValue, so
                    	// CURRENT(5) evaluates to GetCurrentValue(5).
                    	retval.value =  evaluator.GetCurrentValue((INT43 != null ? int.Parse(INT43.Text) : 0));
                    	DebugInfo("CURRENT " + (INT43 != null ? INT43.Text : null));

                    }
                    break;
                case 4 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal45=(IToken)Match(input,31,FOLLOW_31_in_numericAtom696); 
                    	string_literal45_tree = (object)adaptor.Create(string_literal45);
                    	adaptor.AddChild(root_0, string_literal45_tree);

                    	LPAREN46=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom698); 
                    		LPAREN46_tree = (object)adaptor.Create(LPAREN46);
                    		adaptor.AddChild(root_0, LPAREN46_tree);

                    	INT47=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom702); 
                    		INT47_tree = (object)adaptor.Create(INT47);
                    		adaptor.AddChild(root_0, INT47_tree);

                    	RPAREN48=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom704); 
                    		RPAREN48_tree = (object)adaptor.Create(RPAREN48);
                    		adaptor.AddChild(root_0, RPAREN48_tree);

                    	// Same pattern as CURRENT, using evaluator.GetMax; MAX(3) - MIN(3)
                    	// evaluates to GetMax(3) - GetMin(3).
                    	retval.value =  evaluator.GetMax((INT47 != null ? int.Parse(INT47.Text) : 0));
                    	DebugInfo("MAX " + (INT47 != null ? INT47.Text : null));

                    }
                    break;
                case 5 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal49=(IToken)Match(input,32,FOLLOW_32_in_numericAtom712); 
                    	string_literal49_tree = (object)adaptor.Create(string_literal49);
                    	adaptor.AddChild(root_0, string_literal49_tree);

                    	LPAREN50=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom714); 
                    		LPAREN50_tree = (object)adaptor.Create(LPAREN50);
                    		adaptor.AddChild(root_0, LPAREN50_tree);

                    	INT51=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom718); 
                    		INT51_tree = (object)adaptor.Create(INT51);
                    		adaptor.AddChild(root_0, INT51_tree);

                    	RPAREN52=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom720); 
                    		RPAREN52_tree = (object)adaptor.Create(RPAREN52);
                    		adaptor.AddChild(root_0, RPAREN52_tree);

                    	// Returns evaluator.GetMin for the literal argument. The result is an
                    	// ordinary int operand for the levels above.
                    	retval.value =  evaluator.GetMin((INT51 != null ? int.Parse(INT51.Text) : 0));
                    	DebugInfo("MIN " + (INT51 != null ? INT51.Text : null));

                    }
                    break;
                case 6 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal53=(IToken)Match(input,33,FOLLOW_33_in_numericAtom728); 
                    	string_literal53_tree = (object)adaptor.Create(string_literal53);
                    	adaptor.AddChild(root_0, string_literal53_tree);

                    	LPAREN54=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom730); 
                    		LPAREN54_tree = (object)adaptor.Create(LPAREN54);
                    		adaptor.AddChild(root_0, LPAREN54_tree);

                    	INT55=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom734); 
                    		INT55_tree = (object)adaptor.Create(INT55);
                    		adaptor.AddChild(root_0, INT55_tree);

                    	RPAREN56=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom736); 
                    		RPAREN56_tree = (object)adaptor.Create(RPAREN56);
                    		adaptor.AddChild(root_0, RPAREN56_tree);

                    	// Returns evaluator.GetBoundary for the literal argument, matched through
                    	// the same four-token sequence as the other keyword calls.
                    	retval.value =  evaluator.GetBoundary((INT55 != null ? int.Parse(INT55.Text) : 0));
                    	DebugInfo("BOUNDARY " + (INT55 != null ? INT55.Text : null));

                    }
                    break;
                case 7 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal57=(IToken)Match(input,34,FOLLOW_34_in_numericAtom743); 
                    	string_literal57_tree = (object)adaptor.Create(string_literal57);
                    	adaptor.AddChild(root_0, string_literal57_tree);

                    	LPAREN58=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom745); 
                    		LPAREN58_tree = (object)adaptor.Create(LPAREN58);
                    		adaptor.AddChild(root_0, LPAREN58_tree);

                    	INT59=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom749); 
                    		INT59_tree = (object)adaptor.Create(INT59);
                    		adaptor.AddChild(root_0, INT59_tree);

                    	RPAREN60=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom751); 
                    		RPAREN60_tree = (object)adaptor.Create(RPAREN60);
                    		adaptor.AddChild(root_0, RPAREN60_tree);

                    	// GetSymbol's int result becomes an ordinary operand, so it takes part in
                    	// arithmetic like any literal.
                    	retval.value =  evaluator.GetSymbol((INT59 != null ? int.Parse(INT59.Text) : 0));
                    	DebugInfo("SYMBOL " + (INT59 != null ? INT59.Text : null));

                    }
                    break;
                case 8 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal61=(IToken)Match(input,35,FOLLOW_35_in_numericAtom758); 
                    	string_literal61_tree = (object)adaptor.Create(string_literal61);
                    	adaptor.AddChild(root_0, string_literal61_tree);

                    	LPAREN62=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom760); 
                    		LPAREN62_tree = (object)adaptor.Create(LPAREN62);
                    		adaptor.AddChild(root_0, LPAREN62_tree);

                    	// ABS differs from the other keyword calls because its argument is a whole
                    	// expression parsed by numeric(). ABS(2 - 5) therefore passes -3 to
                    	// evaluator.GetAbsResult.
                    	PushFollow(FOLLOW_numeric_in_numericAtom764);
                    	numeric67 = numeric();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, numeric67.Tree);
                    	RPAREN64=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom766); 
                    		RPAREN64_tree = (object)adaptor.Create(RPAREN64);
                    		adaptor.AddChild(root_0, RPAREN64_tree);

                    	// The evaluator computes the result, not this parser, and the value it
                    	// returns is used as is.
                    	retval.value =  evaluator.GetAbsResult((numeric67 != null ? numeric67.value : 0));
                    	DebugInfo("ABS " + (INT55 != null ? INT55.Text : null));

                    }
                    break;
                case 9 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// DRIVE_CODE has its own rule: driveCode() matches the keyword and reads
                    	// the evaluator, and only its code is copied here.
                    	PushFollow(FOLLOW_driveCode_in_numericAtom777);
                    	driveCode69 = driveCode();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, driveCode69.Tree);
                    	retval.value =  (driveCode69 != null ? driveCode69.code : 0);

                    }
                    break;
                case 10 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// The parentheses are matched but, unlike those of the keyword calls, not
                    	// added to the tree, so the AST holds only the inner expression. The value
                    	// passes through, so (2 + 3) * 4 gives 5 * 4 = 20.
                    	LPAREN70=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom786); 
                    	PushFollow(FOLLOW_numeric_in_numericAtom791);
                    	numeric71 = numeric();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, numeric71.Tree);
                    	RPAREN72=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom793); 
                    	retval.value =  (numeric71 != null ? numeric71.value : 0);
                    	DebugInfo("Bracketed expr " + (numeric71 != null ? numeric71.value : (int?) 0));

                    }
                    break;
                case 11 :
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// A STRING atom is accepted and added to the tree, but nothing assigns
                    	// retval.value, so it counts as 0 in the surrounding expression: 5 + "x"
                    	// evaluates to 5.
                    	STRING74=(IToken)Match(input,STRING,FOLLOW_STRING_in_numericAtom805); 
                    		STRING74_tree = (object)adaptor.Create(STRING74);
                    		adaptor.AddChild(root_0, STRING74_tree);

                    	DebugInfo("UNKNOWN VAL " + (STRING74 != null ? STRING74.Text : null));
                    	DebugInfo("numeric atom" + retval.value);

                    }
                    break;
            
            }
            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// String result of LOOKUP; it stays null when the rule fails before the evaluator is called.
    /// </summary>
    public class lookup_return : ParserRuleReturnScope<IToken>
    {
        public string value;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "lookup"
    public ParameterDisplayAntlrParser.lookup_return lookup()
    {   
        // Matches LOOKUP ( numeric ) and turns the computed key into a string through
        // evaluator.Lookup. The key may be any expression, so LOOKUP(DRIVE_CODE + 1) passes
        // DriveCode + 1.
        ParameterDisplayAntlrParser.lookup_return retval = new ParameterDisplayAntlrParser.lookup_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken string_literal75 = null;
        IToken LPAREN76 = null;
        IToken RPAREN78 = null;
        ParameterDisplayAntlrParser.numeric_return numeric77 = default(ParameterDisplayAntlrParser.numeric_return);


        object string_literal75_tree=null;
        object LPAREN76_tree=null;
        object RPAREN78_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	string_literal75=(IToken)Match(input,36,FOLLOW_36_in_lookup827); 
            	string_literal75_tree = (object)adaptor.Create(string_literal75);
            	adaptor.AddChild(root_0, string_literal75_tree);

            	LPAREN76=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_lookup829); 
            		LPAREN76_tree = (object)adaptor.Create(LPAREN76);
            		adaptor.AddChild(root_0, LPAREN76_tree);

            	PushFollow(FOLLOW_numeric_in_lookup833);
            	numeric77 = numeric();
            	state._fsp--;

            	// The inner expression's tree sits between the LPAREN and RPAREN nodes in the flat
            	// list.
            	adaptor.AddChild(root_0, numeric77.Tree);
            	RPAREN78=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_lookup835); 
            		RPAREN78_tree = (object)adaptor.Create(RPAREN78);
            		adaptor.AddChild(root_0, RPAREN78_tree);

            	// Lookup receives the computed int, not the source text, so LOOKUP(2 * 3) and
            	// LOOKUP(6) ask for the same entry.
            	retval.value =  evaluator.Lookup((numeric77 != null ? numeric77.value : 0));
            	DebugInfo("LOOKUP " + (numeric77 != null ? input.ToString(numeric77.Start,numeric77.Stop) : null));

            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

    /// <summary>
    /// Int value of DRIVE_CODE, taken from evaluator.DriveCode.
    /// </summary>
    public class driveCode_return : ParserRuleReturnScope<IToken>
    {
        public int code;
        private object tree;
        public object Tree
        {
        	get { return this.tree; }
        	set { this.tree = (object) value; }
        }
    };

    // $ANTLR start "driveCode"
    public ParameterDisplayAntlrParser.driveCode_return driveCode()
    {   
        // Matches the bare DRIVE_CODE keyword (type 37), which has no parentheses, and reads
        // evaluator.DriveCode on every match, so DRIVE_CODE + DRIVE_CODE reads it twice.
        ParameterDisplayAntlrParser.driveCode_return retval = new ParameterDisplayAntlrParser.driveCode_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken string_literal79 = null;

        object string_literal79_tree=null;

        try 
    	{
            {
            	root_0 = (object)adaptor.Nil();

            	string_literal79=(IToken)Match(input,37,FOLLOW_37_in_driveCode861); 
            	string_literal79_tree = (object)adaptor.Create(string_literal79);
            	adaptor.AddChild(root_0, string_literal79_tree);

            	retval.code =  evaluator.DriveCode;
            	DebugInfo("DRIVE_CODE " + retval.code);

            }

            retval.Stop = input.LT(-1);

            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        
        	catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
    	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }

        finally 	
    	{
        }
        return retval;
    }

	#region DFA

	private void InitializeCyclicDFAs()
	{
	}

	#endregion


 

    /// <summary>
    /// Follow sets for error recovery, one for each rule call or token match above. Each is either
    /// pushed by PushFollow before a rule call or passed to Match, and it lists the token types
    /// allowed to come next at that point. The sets are indexed by token type, so they must stay in
    /// step with the constants above.
    /// </summary>
    public static readonly BitSet FOLLOW_numeric_in_output284 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_driveDescription_in_output296 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_lookup_in_output308 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_29_in_driveDescription326 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_numeric_or_in_numeric347 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_numeric_xor_in_numeric_or369 = new BitSet(new ulong[]{0x12UL});
    public static readonly BitSet FOLLOW_BITWISE_OR_in_numeric_or377 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_xor_in_numeric_or381 = new BitSet(new ulong[]{0x12UL});
    public static readonly BitSet FOLLOW_numeric_and_in_numeric_xor410 = new BitSet(new ulong[]{0x42UL});
    public static readonly BitSet FOLLOW_XOR_in_numeric_xor416 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_and_in_numeric_xor420 = new BitSet(new ulong[]{0x42UL});
    public static readonly BitSet FOLLOW_numeric_shift_in_numeric_and447 = new BitSet(new ulong[]{0x22UL});
    public static readonly BitSet FOLLOW_BITWISE_AND_in_numeric_and454 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_shift_in_numeric_and458 = new BitSet(new ulong[]{0x22UL});
    public static readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift483 = new BitSet(new ulong[]{0x180002UL});
    public static readonly BitSet FOLLOW_SHIFT_LEFT_in_numeric_shift489 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift493 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_SHIFT_RIGHT_in_numeric_shift505 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift509 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub539 = new BitSet(new ulong[]{0xC002UL});
    public static readonly BitSet FOLLOW_ADD_in_numeric_add_sub545 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub549 = new BitSet(new ulong[]{0xC002UL});
    public static readonly BitSet FOLLOW_SUBTRACT_in_numeric_add_sub558 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub562 = new BitSet(new ulong[]{0xC002UL});
    public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div592 = new BitSet(new ulong[]{0x70002UL});
    public static readonly BitSet FOLLOW_MULTIPLY_in_numeric_mult_div598 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div602 = new BitSet(new ulong[]{0x70002UL});
    public static readonly BitSet FOLLOW_DIVIDE_in_numeric_mult_div611 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div615 = new BitSet(new ulong[]{0x70002UL});
    public static readonly BitSet FOLLOW_MODULUS_in_numeric_mult_div624 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div628 = new BitSet(new ulong[]{0x70002UL});
    public static readonly BitSet FOLLOW_INT_in_numericAtom664 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_HEX_in_numericAtom674 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_30_in_numericAtom681 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom683 = new BitSet(new ulong[]{0x1000000UL});
    public static readonly BitSet FOLLOW_INT_in_numericAtom687 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom689 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_31_in_numericAtom696 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom698 = new BitSet(new ulong[]{0x1000000UL});
    public static readonly BitSet FOLLOW_INT_in_numericAtom702 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom704 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_32_in_numericAtom712 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom714 = new BitSet(new ulong[]{0x1000000UL});
    public static readonly BitSet FOLLOW_INT_in_numericAtom718 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom720 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_33_in_numericAtom728 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom730 = new BitSet(new ulong[]{0x1000000UL});
    public static readonly BitSet FOLLOW_INT_in_numericAtom734 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom736 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_34_in_numericAtom743 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom745 = new BitSet(new ulong[]{0x1000000UL});
    public static readonly BitSet FOLLOW_INT_in_numericAtom749 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom751 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_35_in_numericAtom758 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom760 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_in_numericAtom764 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom766 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_driveCode_in_numericAtom777 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_LPAREN_in_numericAtom786 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_in_numericAtom791 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_numericAtom793 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_STRING_in_numericAtom805 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_36_in_lookup827 = new BitSet(new ulong[]{0x200000UL});
    public static readonly BitSet FOLLOW_LPAREN_in_lookup829 = new BitSet(new ulong[]{0x2FC7200000UL});
    public static readonly BitSet FOLLOW_numeric_in_lookup833 = new BitSet(new ulong[]{0x400000UL});
    public static readonly BitSet FOLLOW_RPAREN_in_lookup835 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_37_in_driveCode861 = new BitSet(new ulong[]{0x2UL});
}
}
