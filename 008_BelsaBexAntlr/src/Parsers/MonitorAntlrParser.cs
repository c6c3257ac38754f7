/*
 * Parses and evaluates integer expressions in one pass over an ANTLR token stream. output calls
 * numeric, which descends through the or, xor, and, shift, add/sub and mult/div levels to
 * numericAtom, so each deeper level binds tighter. Each rule method returns a scope object that
 * carries the computed int and a tree built by the shared adaptor. Values are folded left to right
 * as operators are matched; they are not read back from the tree. Keyword atoms such as CURRENT,
 * MAX and DRIVE_CODE take their numbers from the evaluator, so SetEvaluator must be called before
 * parsing input that uses them. Around each sub-rule call, PushFollow is paired with state._fsp--,
 * and every rule catches RecognitionException by reporting, recovering and returning an error
 * node.
 */
#pragma warning disable 168, 219
#pragma warning disable 162

using Antlr.Runtime;
namespace  BelsaBex.Antlr.Parsers 
{

/// <summary>
/// A recursive-descent parser whose rule methods compute an int while they consume tokens, one
/// method per operator level. Operator tokens are attached with AddChild beside their operands and
/// are never made roots, so the resulting tree is a flat token list rather than a structure shaped
/// by precedence.
/// </summary>
public class MonitorAntlrParser : Parser
{
    /// <summary>
    /// Token type numbers. They must equal the types the lexer emits and the positions of the
    /// matching names in tokenNames, because lookahead compares input.LA(1) against them and
    /// TokenNames is indexed by type. For example, BITWISE_OR is 4 and tokenNames[4] is
    /// "BITWISE_OR".
    /// </summary>
    public const int BITWISE_AND = 5;
    public const int LT = 10;
    /// <summary>
    /// T__29 to T__34 are the keyword literals. Per tokenNames they are 'CURRENT' (29), 'MAX' (30),
    /// 'MIN' (31), 'BOUNDARY' (32), 'SYMBOL' (33) and 'DRIVE_CODE' (34), and numericAtom and
    /// driveCode match them by these raw numbers.
    /// </summary>
    public const int T__29 = 29;
    public const int XOR = 6;
    public const int GTE = 11;
    public const int BITWISE_OR = 4;
    public const int INT = 24;
    public const int SUBTRACT = 15;
    /// <summary>
    /// EOF is the type the stream reports after the last token. No rule here matches it, so
    /// reaching it only ends operator loops by failing their lookahead tests.
    /// </summary>
    public const int EOF = -1;
    public const int SEMI = 23;
    public const int LTE = 12;
    public const int LPAREN = 21;
    public const int SHIFT_LEFT = 19;
    public const int T__30 = 30;
    public const int RPAREN = 22;
    public const int T__31 = 31;
    public const int T__32 = 32;
    public const int WS = 28;
    public const int SHIFT_RIGHT = 20;
    public const int T__33 = 33;
    public const int NEQ = 8;
    public const int T__34 = 34;
    public const int MULTIPLY = 16;
    public const int HEX = 25;
    public const int MODULUS = 18;
    public const int ASSIGN = 13;
    public const int GT = 9;
    public const int EQ = 7;
    public const int COMMENT = 27;
    public const int DIVIDE = 17;
    public const int STRING = 26;
    public const int ADD = 14;

    /// <summary>
    /// The source of every keyword atom's value, read at the moment the keyword is matched. It
    /// stays null until SetEvaluator is called, so parsing any keyword atom needs it set first.
    /// </summary>
    private IMonitorEvaluator evaluator;



        /// <summary>
        /// Builds the parser with a fresh RecognizerSharedState, so the follow stack and error
        /// state start empty.
        /// </summary>
        public MonitorAntlrParser(ITokenStream input)
    		: this(input, new RecognizerSharedState()) {
        }

        /// <summary>
        /// Takes a caller-supplied shared state, so several recognizers can share one error and
        /// follow-stack state. InitializeCyclicDFAs has an empty body, because every decision below
        /// is made by direct LA(1) tests.
        /// </summary>
        public MonitorAntlrParser(ITokenStream input, RecognizerSharedState state)
    		: base(input, state) {
            InitializeCyclicDFAs();
        }


    /// <summary>
    /// Every rule uses this adaptor to create nodes, build nil-rooted child lists and mark token
    /// boundaries. It defaults to CommonTreeAdaptor; replacing it changes the node type but not the
    /// computed values.
    /// </summary>
    protected global::Antlr.Runtime.Tree.ITreeAdaptor adaptor = new global::Antlr.Runtime.Tree.CommonTreeAdaptor();

    /// <summary>
    /// Set it before calling output. Rules read the field on each call, so changing it mid-parse
    /// would mix nodes from two adaptors in one tree.
    /// </summary>
    public global::Antlr.Runtime.Tree.ITreeAdaptor TreeAdaptor
    {
    	get { return this.adaptor; }
    	set {
    	    this.adaptor = value;
    	}
    }

    /// <summary>
    /// Returns the shared static array itself, so a change made through it by one caller is seen by
    /// every parser instance.
    /// </summary>
    override public string[] TokenNames {
		get { return MonitorAntlrParser.tokenNames; }
    }

    override public string GrammarFileName {
		get { return @"D:\Project\TalleVex\MonitorAntlr.g"; }
    }



    /// <summary>
    /// Stores the value source for keyword atoms. Because atoms read the evaluator only when they
    /// are matched, a later call replaces the source for every keyword parsed afterwards.
    /// </summary>
    public void SetEvaluator(IMonitorEvaluator e) {
        evaluator = e;
    }

    /// <summary>
    /// The body is empty, so every trace string the rules build is discarded after its
    /// concatenation and ToString calls have run. Neither the values nor the tree depend on it.
    /// </summary>
    private void DebugInfo( string s ) {
    }


    /// <summary>
    /// Result scope of output. Unlike the other scopes, it stores the computed value as an object.
    /// </summary>
    public class output_return : ParserRuleReturnScope<IToken>
    {
        /// <summary>
        /// Holds a boxed int on success, so callers unbox it with (int).
        /// </summary>
        public object o;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    /// <summary>
    /// Entry point: parses one numeric expression and returns its value in o. Nothing here requires
    /// end of input after the expression, so tokens after a complete expression are left unread.
    /// For "1 &lt;&lt; 2 &lt;&lt; 3", the shift level takes only 1 &lt;&lt; 2 = 4, and the second
    /// shift stays in the stream.
    /// </summary>
    public MonitorAntlrParser.output_return output()
    {   
        MonitorAntlrParser.output_return retval = new MonitorAntlrParser.output_return();
        // Start records the rule's first token, so SetTokenBoundaries and ErrorNode can span the
        // consumed input.
        retval.Start = input.LT(1);
        object root_0 = null;

        MonitorAntlrParser.numeric_return numeric1 = default(MonitorAntlrParser.numeric_return);


        try 
    	{
            // MonitorAntlr.g:25:5: ( numeric )
            // MonitorAntlr.g:26:9: numeric
            {
            	// The nil root only collects children; RulePostProcessing later collapses it to
            	// its child when there is exactly one.
            	root_0 = (object)adaptor.Nil();

            	// PushFollow pushes the follow set used if the sub-rule must resynchronise, and
            	// the state._fsp-- right after the call pops it. The two must stay paired, or
            	// later recovery would consult a stale set.
            	PushFollow(FOLLOW_numeric_in_output284);
            	numeric1 = numeric();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric1.Tree);

            	 // Boxes numeric's int into o. The null test always passes, because numeric
            	 // returns a new scope object on every path.
            	 retval.o =  (numeric1 != null ? numeric1.value : default(int)) ; DebugInfo("numeric " + (numeric1 != null ? numeric1.value : default(int)).ToString()); 

            }

            	// LT(-1) is the last consumed token and marks the end of the rule's input.
            	retval.Stop = input.LT(-1);

            	// Turns the nil-rooted list into the rule's tree: a lone child is returned by
            	// itself, and several children stay under the nil root.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            // On a recognition error, the error is reported, Recover skips tokens, and the tree is
            // replaced by an error node spanning from Start to the last consumed token. o keeps
            // whatever was assigned before the failure.
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        // The scope is returned on every path, including after recovery, so callers check the tree
        // or the parser's error state rather than expecting an exception.
        return retval;
    }

    /// <summary>
    /// Follow sets are bit sets over token types that the runtime uses only when a match fails and
    /// it must resynchronise. They play no part in choosing an alternative.
    /// </summary>
    static public readonly BitSet FOLLOW_numeric_in_output284 = new BitSet(new ulong[]{0x0000000000000002UL});


    /// <summary>
    /// Result scope of numeric. value starts at 0, so a failed parse leaves whatever partial result
    /// was reached.
    /// </summary>
    public class numeric_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric"
    // MonitorAntlr.g:32:1: numeric returns [int value] : numeric_or ;
    public MonitorAntlrParser.numeric_return numeric()
    {   
        // Forwards numeric_or's value unchanged. output and the parenthesised atom both enter the
        // precedence chain through this rule, which is what lets "(1 | 2) & 3" nest: the inner
        // group yields 3, and 3 & 3 = 3.
        MonitorAntlrParser.numeric_return retval = new MonitorAntlrParser.numeric_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        MonitorAntlrParser.numeric_or_return numeric_or2 = default(MonitorAntlrParser.numeric_or_return);



              
        try 
    	{
            // MonitorAntlr.g:33:9: ( numeric_or )
            // MonitorAntlr.g:34:9: numeric_or
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_or_in_numeric304);
            	numeric_or2 = numeric_or();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_or2.Tree);
            	 retval.value =  (numeric_or2 != null ? numeric_or2.value : default(int)) ; DebugInfo("numeric " + (numeric_or2 != null ? numeric_or2.value : default(int)).ToString()); 

            }

            	retval.Stop = input.LT(-1);

            	// A single-operand level hands its operand's tree upward unchanged, because
            	// post-processing returns the lone child.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numeric_or_in_numeric304 = new BitSet(new ulong[]{0x0000000000000002UL});


    /// <summary>
    /// Carries the running OR of the operands matched so far.
    /// </summary>
    public class numeric_or_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric_or"
    // MonitorAntlr.g:37:1: numeric_or returns [int value] : numeric_xor ( BITWISE_OR numeric_xor )* ;
    public MonitorAntlrParser.numeric_or_return numeric_or()
    {   
        // Lowest-precedence level: reads one numeric_xor, then, while LA(1) is BITWISE_OR, matches
        // the operator and another numeric_xor and ORs that operand in, so a | b | c folds left to
        // right.
        MonitorAntlrParser.numeric_or_return retval = new MonitorAntlrParser.numeric_or_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken BITWISE_OR4 = null;
        MonitorAntlrParser.numeric_xor_return numeric_xor3 = default(MonitorAntlrParser.numeric_xor_return);

        MonitorAntlrParser.numeric_xor_return numeric_xor5 = default(MonitorAntlrParser.numeric_xor_return);

        object BITWISE_OR4_tree=null;


              
        try 
    	{
            // MonitorAntlr.g:38:9: ( numeric_xor ( BITWISE_OR numeric_xor )* )
            // MonitorAntlr.g:39:9: numeric_xor ( BITWISE_OR numeric_xor )*
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_xor_in_numeric_or326);
            	numeric_xor3 = numeric_xor();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_xor3.Tree);
            	 // Seeds the running value with the first operand; if no BITWISE_OR follows, this
            	 // is the result unchanged.
            	 retval.value =  (numeric_xor3 != null ? numeric_xor3.value : default(int)) ; 
            	// MonitorAntlr.g:40:9: ( BITWISE_OR numeric_xor )*
            	do 
            	{
            	    // alt1 starts at 2, the exit choice. Only a BITWISE_OR lookahead switches it
            	    // to 1, so any other token, including EOF, ends the loop without being
            	    // consumed.
            	    int alt1 = 2;
            	    // LA(1) peeks at the next token type without consuming it.
            	    int LA1_0 = input.LA(1);

            	    if ( (LA1_0 == BITWISE_OR) )
            	    {
            	        alt1 = 1;
            	    }


            	    switch (alt1) 
            		{
            			case 1 :
            			    // MonitorAntlr.g:41:9: BITWISE_OR numeric_xor
            			    {
            			    	// The lookahead test above guarantees this Match sees BITWISE_OR.
            			    	// It consumes the operator, and the node made from it becomes a
            			    	// sibling of the operands under root_0.
            			    	BITWISE_OR4=(IToken)Match(input,BITWISE_OR,FOLLOW_BITWISE_OR_in_numeric_or334); 
            			    	BITWISE_OR4_tree = (object)adaptor.Create(BITWISE_OR4);
            			    	adaptor.AddChild(root_0, BITWISE_OR4_tree);

            			    	PushFollow(FOLLOW_numeric_xor_in_numeric_or338);
            			    	numeric_xor5 = numeric_xor();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_xor5.Tree);
            			    	 // ORs the new operand into the running value: for 1 | 2 | 4 the
            			    	 // passes give 1|2 = 3, then 3|4 = 7.
            			    	 retval.value |=  (numeric_xor5 != null ? numeric_xor5.value : default(int)) ; DebugInfo("num or " + retval.value.ToString() + " (" + (numeric_xor3 != null ? numeric_xor3.value : default(int)).ToString() + " | " + (numeric_xor5 != null ? numeric_xor5.value : default(int)).ToString() + ")"); 

            			    }
            			    break;

            			default:
            			    // The default branch leaves the do-while, whose condition is always
            			    // true, through this goto; apart from exceptions, it is the loop's
            			    // only exit.
            			    goto loop1;
            	    }
            	} while (true);

            	loop1:
            		;	// Stops C# compiler whinging that label 'loop1' has no statements

            }

            	retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numeric_xor_in_numeric_or326 = new BitSet(new ulong[]{0x0000000000000012UL});
    /// <summary>
    /// The follow set after an operator is the same constant at every level and at each parenthesis
    /// opening, the point where an operand must start next.
    /// </summary>
    static public readonly BitSet FOLLOW_BITWISE_OR_in_numeric_or334 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_xor_in_numeric_or338 = new BitSet(new ulong[]{0x0000000000000012UL});


    public class numeric_xor_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric_xor"
    // MonitorAntlr.g:46:1: numeric_xor returns [int value] : numeric_and ( XOR numeric_and )* ;
    public MonitorAntlrParser.numeric_xor_return numeric_xor()
    {   
        // Middle bitwise level: numeric_and operands joined by XOR and folded left to right, so
        // XOR binds tighter than BITWISE_OR and looser than BITWISE_AND. For example, 1 | 2 ^ 3
        // evaluates 2 ^ 3 = 1 first, then 1 | 1 = 1.
        MonitorAntlrParser.numeric_xor_return retval = new MonitorAntlrParser.numeric_xor_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken XOR6 = null;
        MonitorAntlrParser.numeric_and_return numeric_and7 = default(MonitorAntlrParser.numeric_and_return);

        MonitorAntlrParser.numeric_and_return numeric_and8 = default(MonitorAntlrParser.numeric_and_return);

        object XOR6_tree=null;


              
        try 
    	{
            // MonitorAntlr.g:47:9: ( numeric_and ( XOR numeric_and )* )
            // MonitorAntlr.g:48:9: numeric_and ( XOR numeric_and )*
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_and_in_numeric_xor367);
            	numeric_and7 = numeric_and();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_and7.Tree);
            	 retval.value =  (numeric_and7 != null ? numeric_and7.value : default(int)) ; 
            	// MonitorAntlr.g:49:9: ( XOR numeric_and )*
            	do 
            	{
            	    int alt2 = 2;
            	    int LA2_0 = input.LA(1);

            	    // Only XOR continues the loop; a BITWISE_OR here is left for numeric_or to
            	    // consume.
            	    if ( (LA2_0 == XOR) )
            	    {
            	        alt2 = 1;
            	    }


            	    switch (alt2) 
            		{
            			case 1 :
            			    // MonitorAntlr.g:50:9: XOR numeric_and
            			    {
            			    	XOR6=(IToken)Match(input,XOR,FOLLOW_XOR_in_numeric_xor373); 
            			    	XOR6_tree = (object)adaptor.Create(XOR6);
            			    	adaptor.AddChild(root_0, XOR6_tree);

            			    	PushFollow(FOLLOW_numeric_and_in_numeric_xor377);
            			    	numeric_and8 = numeric_and();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_and8.Tree);
            			    	 // For 6 ^ 3 ^ 1: 6^3 = 5, then 5^1 = 4.
            			    	 retval.value ^=  (numeric_and8 != null ? numeric_and8.value : default(int)) ; DebugInfo("num xor " + retval.value.ToString() + " (" + (numeric_and7 != null ? numeric_and7.value : default(int)).ToString() + " ^ " + (numeric_and8 != null ? numeric_and8.value : default(int)).ToString() + ")"); 

            			    }
            			    break;

            			default:
            			    goto loop2;
            	    }
            	} while (true);

            	loop2:
            		;	// Stops C# compiler whinging that label 'loop2' has no statements

            }

            	retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numeric_and_in_numeric_xor367 = new BitSet(new ulong[]{0x0000000000000042UL});
    static public readonly BitSet FOLLOW_XOR_in_numeric_xor373 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_and_in_numeric_xor377 = new BitSet(new ulong[]{0x0000000000000042UL});


    public class numeric_and_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric_and"
    // MonitorAntlr.g:55:1: numeric_and returns [int value] : numeric_shift ( BITWISE_AND numeric_shift )* ;
    public MonitorAntlrParser.numeric_and_return numeric_and()
    {   
        // Tightest bitwise level: numeric_shift operands joined by BITWISE_AND and folded left to
        // right, so 1 ^ 3 & 2 is 1 ^ (3 & 2) = 1 ^ 2 = 3.
        MonitorAntlrParser.numeric_and_return retval = new MonitorAntlrParser.numeric_and_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken BITWISE_AND10 = null;
        MonitorAntlrParser.numeric_shift_return numeric_shift9 = default(MonitorAntlrParser.numeric_shift_return);

        MonitorAntlrParser.numeric_shift_return numeric_shift11 = default(MonitorAntlrParser.numeric_shift_return);

        object BITWISE_AND10_tree=null;


              
        try 
    	{
            // MonitorAntlr.g:56:9: ( numeric_shift ( BITWISE_AND numeric_shift )* )
            // MonitorAntlr.g:57:9: numeric_shift ( BITWISE_AND numeric_shift )*
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_shift_in_numeric_and404);
            	numeric_shift9 = numeric_shift();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_shift9.Tree);
            	 retval.value =  (numeric_shift9 != null ? numeric_shift9.value : default(int)) ; DebugInfo("num and " + retval.value.ToString()); 
            	// MonitorAntlr.g:58:9: ( BITWISE_AND numeric_shift )*
            	do 
            	{
            	    int alt3 = 2;
            	    int LA3_0 = input.LA(1);

            	    if ( (LA3_0 == BITWISE_AND) )
            	    {
            	        alt3 = 1;
            	    }


            	    switch (alt3) 
            		{
            			case 1 :
            			    // MonitorAntlr.g:59:9: BITWISE_AND numeric_shift
            			    {
            			    	BITWISE_AND10=(IToken)Match(input,BITWISE_AND,FOLLOW_BITWISE_AND_in_numeric_and411); 
            			    	BITWISE_AND10_tree = (object)adaptor.Create(BITWISE_AND10);
            			    	adaptor.AddChild(root_0, BITWISE_AND10_tree);

            			    	PushFollow(FOLLOW_numeric_shift_in_numeric_and415);
            			    	numeric_shift11 = numeric_shift();
            			    	state._fsp--;

            			    	adaptor.AddChild(root_0, numeric_shift11.Tree);
            			    	 // For 12 & 10 & 8: 12&10 = 8, then 8&8 = 8. Any zero operand
            			    	 // clears every bit, so x & 0 is 0.
            			    	 retval.value &=  (numeric_shift11 != null ? numeric_shift11.value : default(int)) ; DebugInfo("num and " + retval.value.ToString() + " (" + (numeric_shift9 != null ? numeric_shift9.value : default(int)).ToString() + " & " + (numeric_shift11 != null ? numeric_shift11.value : default(int)).ToString() + ")"); 

            			    }
            			    break;

            			default:
            			    goto loop3;
            	    }
            	} while (true);

            	loop3:
            		;	// Stops C# compiler whinging that label 'loop3' has no statements

            }

            	retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numeric_shift_in_numeric_and404 = new BitSet(new ulong[]{0x0000000000000022UL});
    static public readonly BitSet FOLLOW_BITWISE_AND_in_numeric_and411 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_shift_in_numeric_and415 = new BitSet(new ulong[]{0x0000000000000022UL});


    public class numeric_shift_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric_shift"
    // MonitorAntlr.g:64:1: numeric_shift returns [int value] : numeric_add_sub ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )? ;
    public MonitorAntlrParser.numeric_shift_return numeric_shift()
    {   
        // Shift level: one numeric_add_sub, then at most one SHIFT_LEFT or SHIFT_RIGHT followed by
        // a second numeric_add_sub. Unlike the other levels it has no loop, so shifts do not chain
        // here. Addition binds tighter, so 1 << 1 + 2 is 1 << 3 = 8.
        MonitorAntlrParser.numeric_shift_return retval = new MonitorAntlrParser.numeric_shift_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken SHIFT_LEFT13 = null;
        IToken SHIFT_RIGHT14 = null;
        MonitorAntlrParser.numeric_add_sub_return numeric_add_sub12 = default(MonitorAntlrParser.numeric_add_sub_return);

        MonitorAntlrParser.numeric_add_sub_return numeric_add_sub15 = default(MonitorAntlrParser.numeric_add_sub_return);

        object SHIFT_LEFT13_tree=null;
        object SHIFT_RIGHT14_tree=null;


              
        try 
    	{
            // MonitorAntlr.g:65:9: ( numeric_add_sub ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )? )
            // MonitorAntlr.g:66:9: numeric_add_sub ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )?
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift440);
            	numeric_add_sub12 = numeric_add_sub();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_add_sub12.Tree);
            	 retval.value =  (numeric_add_sub12 != null ? numeric_add_sub12.value : default(int)) ; 
            	// MonitorAntlr.g:67:9: ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )?
            	int alt5 = 2;
            	int LA5_0 = input.LA(1);

            	// SHIFT_LEFT and SHIFT_RIGHT have the adjacent types 19 and 20, so this range test
            	// admits exactly those two. It relies on the two staying adjacent in the
            	// numbering.
            	if ( ((LA5_0 >= SHIFT_LEFT && LA5_0 <= SHIFT_RIGHT)) )
            	{
            	    alt5 = 1;
            	}
            	switch (alt5) 
            	{
            	    case 1 :
            	        // MonitorAntlr.g:68:9: ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub
            	        {
            	        	// MonitorAntlr.g:68:9: ( SHIFT_LEFT | SHIFT_RIGHT )
            	        	int alt4 = 2;
            	        	int LA4_0 = input.LA(1);

            	        	// Picks which shift to apply. The range test above already admitted
            	        	// only 19 or 20, so the else branch cannot be reached from this path.
            	        	if ( (LA4_0 == SHIFT_LEFT) )
            	        	{
            	        	    alt4 = 1;
            	        	}
            	        	else if ( (LA4_0 == SHIFT_RIGHT) )
            	        	{
            	        	    alt4 = 2;
            	        	}
            	        	else 
            	        	{
            	        	    // Thrown inside the try, so the catch below reports it and keeps
            	        	    // the left operand's value.
            	        	    NoViableAltException nvae_d4s0 =
            	        	        new NoViableAltException("", 4, 0, input);

            	        	    throw nvae_d4s0;
            	        	}
            	        	switch (alt4) 
            	        	{
            	        	    case 1 :
            	        	        // MonitorAntlr.g:69:13: SHIFT_LEFT
            	        	        {
            	        	        	SHIFT_LEFT13=(IToken)Match(input,SHIFT_LEFT,FOLLOW_SHIFT_LEFT_in_numeric_shift446); 
            	        	        	SHIFT_LEFT13_tree = (object)adaptor.Create(SHIFT_LEFT13);
            	        	        	adaptor.AddChild(root_0, SHIFT_LEFT13_tree);

            	        	        	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift450);
            	        	        	numeric_add_sub15 = numeric_add_sub();
            	        	        	state._fsp--;

            	        	        	adaptor.AddChild(root_0, numeric_add_sub15.Tree);
            	        	        	 // C# masks an int shift count to its low five bits, so 1
            	        	        	 // << 33 yields 2 and 1 << 32 yields 1. A negative count
            	        	        	 // is masked the same way, with -1 acting as 31.
            	        	        	 retval.value <<=  (numeric_add_sub15 != null ? numeric_add_sub15.value : default(int)) ; DebugInfo("num shift " + retval.value.ToString() + " (" + (numeric_add_sub12 != null ? numeric_add_sub12.value : default(int)).ToString() + " << " + (numeric_add_sub15 != null ? numeric_add_sub15.value : default(int)).ToString() + ")"); 

            	        	        }
            	        	        break;
            	        	    case 2 :
            	        	        // MonitorAntlr.g:70:13: SHIFT_RIGHT
            	        	        {
            	        	        	SHIFT_RIGHT14=(IToken)Match(input,SHIFT_RIGHT,FOLLOW_SHIFT_RIGHT_in_numeric_shift462); 
            	        	        	SHIFT_RIGHT14_tree = (object)adaptor.Create(SHIFT_RIGHT14);
            	        	        	adaptor.AddChild(root_0, SHIFT_RIGHT14_tree);

            	        	        	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift466);
            	        	        	numeric_add_sub15 = numeric_add_sub();
            	        	        	state._fsp--;

            	        	        	adaptor.AddChild(root_0, numeric_add_sub15.Tree);
            	        	        	 // >> on int is arithmetic and copies the sign bit: -8 >>
            	        	        	 // 1 is -4, and -1 >> 5 stays -1. The count is masked to
            	        	        	 // five bits, as for <<.
            	        	        	 retval.value >>=  (numeric_add_sub15 != null ? numeric_add_sub15.value : default(int)) ; DebugInfo("num shift " + retval.value.ToString() + " (" + (numeric_add_sub12 != null ? numeric_add_sub12.value : default(int)).ToString() + " >> " + (numeric_add_sub15 != null ? numeric_add_sub15.value : default(int)).ToString() + ")"); 

            	        	        }
            	        	        break;

            	        	}


            	        }
            	        break;

            	}


            }

            	retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift440 = new BitSet(new ulong[]{0x0000000000180002UL});
    static public readonly BitSet FOLLOW_SHIFT_LEFT_in_numeric_shift446 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift450 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_SHIFT_RIGHT_in_numeric_shift462 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift466 = new BitSet(new ulong[]{0x0000000000000002UL});


    public class numeric_add_sub_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric_add_sub"
    // MonitorAntlr.g:76:1: numeric_add_sub returns [int value] : numeric_mult_div ( ( ADD numeric_mult_div ) | ( SUBTRACT numeric_mult_div ) )* ;
    public MonitorAntlrParser.numeric_add_sub_return numeric_add_sub()
    {   
        // Additive level: numeric_mult_div operands joined by ADD or SUBTRACT in any mix and
        // folded left to right, so subtraction is left-associative.
        MonitorAntlrParser.numeric_add_sub_return retval = new MonitorAntlrParser.numeric_add_sub_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken ADD17 = null;
        IToken SUBTRACT19 = null;
        MonitorAntlrParser.numeric_mult_div_return numeric_mult_div16 = default(MonitorAntlrParser.numeric_mult_div_return);

        MonitorAntlrParser.numeric_mult_div_return numeric_mult_div18 = default(MonitorAntlrParser.numeric_mult_div_return);

        MonitorAntlrParser.numeric_mult_div_return numeric_mult_div20 = default(MonitorAntlrParser.numeric_mult_div_return);

        object ADD17_tree=null;
        object SUBTRACT19_tree=null;


              
        try 
    	{
            // MonitorAntlr.g:77:9: ( numeric_mult_div ( ( ADD numeric_mult_div ) | ( SUBTRACT numeric_mult_div ) )* )
            // MonitorAntlr.g:78:9: numeric_mult_div ( ( ADD numeric_mult_div ) | ( SUBTRACT numeric_mult_div ) )*
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub496);
            	numeric_mult_div16 = numeric_mult_div();
            	state._fsp--;

            	adaptor.AddChild(root_0, numeric_mult_div16.Tree);
            	 retval.value =  (numeric_mult_div16 != null ? numeric_mult_div16.value : default(int)) ; 
            	// MonitorAntlr.g:79:9: ( ( ADD numeric_mult_div ) | ( SUBTRACT numeric_mult_div ) )*
            	do 
            	{
            	    // alt6 has three choices: 1 for ADD, 2 for SUBTRACT, and 3, the default, to
            	    // stop.
            	    int alt6 = 3;
            	    int LA6_0 = input.LA(1);

            	    if ( (LA6_0 == ADD) )
            	    {
            	        alt6 = 1;
            	    }
            	    else if ( (LA6_0 == SUBTRACT) )
            	    {
            	        alt6 = 2;
            	    }


            	    switch (alt6) 
            		{
            			case 1 :
            			    // MonitorAntlr.g:80:13: ( ADD numeric_mult_div )
            			    {
            			    	// MonitorAntlr.g:80:13: ( ADD numeric_mult_div )
            			    	// MonitorAntlr.g:81:17: ADD numeric_mult_div
            			    	{
            			    		ADD17=(IToken)Match(input,ADD,FOLLOW_ADD_in_numeric_add_sub502); 
            			    		ADD17_tree = (object)adaptor.Create(ADD17);
            			    		adaptor.AddChild(root_0, ADD17_tree);

            			    		PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub506);
            			    		numeric_mult_div18 = numeric_mult_div();
            			    		state._fsp--;

            			    		adaptor.AddChild(root_0, numeric_mult_div18.Tree);
            			    		 // The right operand has already been reduced by the
            			    		 // multiplicative level, so 2 + 3 * 4 adds 12 and gives 14.
            			    		 retval.value +=  (numeric_mult_div18 != null ? numeric_mult_div18.value : default(int)) ; DebugInfo("num add " + retval.value.ToString() + " (" + (numeric_mult_div16 != null ? numeric_mult_div16.value : default(int)).ToString() + " + " + (numeric_mult_div18 != null ? numeric_mult_div18.value : default(int)).ToString() + ")"); 

            			    	}


            			    }
            			    break;
            			case 2 :
            			    // MonitorAntlr.g:86:13: ( SUBTRACT numeric_mult_div )
            			    {
            			    	// MonitorAntlr.g:86:13: ( SUBTRACT numeric_mult_div )
            			    	// MonitorAntlr.g:87:17: SUBTRACT numeric_mult_div
            			    	{
            			    		SUBTRACT19=(IToken)Match(input,SUBTRACT,FOLLOW_SUBTRACT_in_numeric_add_sub515); 
            			    		SUBTRACT19_tree = (object)adaptor.Create(SUBTRACT19);
            			    		adaptor.AddChild(root_0, SUBTRACT19_tree);

            			    		PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub519);
            			    		numeric_mult_div20 = numeric_mult_div();
            			    		state._fsp--;

            			    		adaptor.AddChild(root_0, numeric_mult_div20.Tree);
            			    		 // For 10 - 3 - 2, the subtractions run in order: 10-3 = 7,
            			    		 // then 7-2 = 5, not 10-(3-2) = 9.
            			    		 retval.value -=  (numeric_mult_div20 != null ? numeric_mult_div20.value : default(int)) ; DebugInfo("num sub " + retval.value.ToString() + " (" + (numeric_mult_div16 != null ? numeric_mult_div16.value : default(int)).ToString() + " - " + (numeric_mult_div20 != null ? numeric_mult_div20.value : default(int)).ToString() + ")"); 

            			    	}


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
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub496 = new BitSet(new ulong[]{0x000000000000C002UL});
    static public readonly BitSet FOLLOW_ADD_in_numeric_add_sub502 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub506 = new BitSet(new ulong[]{0x000000000000C002UL});
    static public readonly BitSet FOLLOW_SUBTRACT_in_numeric_add_sub515 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub519 = new BitSet(new ulong[]{0x000000000000C002UL});


    public class numeric_mult_div_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numeric_mult_div"
    // MonitorAntlr.g:97:1: numeric_mult_div returns [int value] : numericAtom ( ( MULTIPLY numericAtom ) | ( DIVIDE numericAtom ) | ( MODULUS numericAtom ) )* ;
    public MonitorAntlrParser.numeric_mult_div_return numeric_mult_div()
    {   
        // Multiplicative level: numericAtom operands joined by MULTIPLY, DIVIDE or MODULUS and
        // folded left to right in integer arithmetic.
        MonitorAntlrParser.numeric_mult_div_return retval = new MonitorAntlrParser.numeric_mult_div_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken MULTIPLY22 = null;
        IToken DIVIDE25 = null;
        IToken MODULUS28 = null;
        MonitorAntlrParser.numericAtom_return numericAtom21 = default(MonitorAntlrParser.numericAtom_return);

        MonitorAntlrParser.numericAtom_return numericAtom23 = default(MonitorAntlrParser.numericAtom_return);

        MonitorAntlrParser.numericAtom_return numericAtom26 = default(MonitorAntlrParser.numericAtom_return);

        MonitorAntlrParser.numericAtom_return numericAtom29 = default(MonitorAntlrParser.numericAtom_return);

        object MULTIPLY22_tree=null;
        object DIVIDE25_tree=null;
        object MODULUS28_tree=null;


              
        try 
    	{
            // MonitorAntlr.g:98:9: ( numericAtom ( ( MULTIPLY numericAtom ) | ( DIVIDE numericAtom ) | ( MODULUS numericAtom ) )* )
            // MonitorAntlr.g:99:9: numericAtom ( ( MULTIPLY numericAtom ) | ( DIVIDE numericAtom ) | ( MODULUS numericAtom ) )*
            {
            	root_0 = (object)adaptor.Nil();

            	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div549);
            	numericAtom21 = numericAtom();
            	state._fsp--;

            	adaptor.AddChild(root_0, numericAtom21.Tree);
            	 retval.value =  (numericAtom21 != null ? numericAtom21.value : default(int)) ; 
            	// MonitorAntlr.g:100:9: ( ( MULTIPLY numericAtom ) | ( DIVIDE numericAtom ) | ( MODULUS numericAtom ) )*
            	do 
            	{
            	    int alt7 = 4;
            	    // Any token other than the three operators keeps alt7 at 4 and ends the loop.
            	    switch ( input.LA(1) ) 
            	    {
            	    case MULTIPLY:
            	    	{
            	        alt7 = 1;
            	        }
            	        break;
            	    case DIVIDE:
            	    	{
            	        alt7 = 2;
            	        }
            	        break;
            	    case MODULUS:
            	    	{
            	        alt7 = 3;
            	        }
            	        break;

            	    }

            	    switch (alt7) 
            		{
            			case 1 :
            			    // MonitorAntlr.g:101:9: ( MULTIPLY numericAtom )
            			    {
            			    	// MonitorAntlr.g:101:9: ( MULTIPLY numericAtom )
            			    	// MonitorAntlr.g:102:9: MULTIPLY numericAtom
            			    	{
            			    		MULTIPLY22=(IToken)Match(input,MULTIPLY,FOLLOW_MULTIPLY_in_numeric_mult_div555); 
            			    		MULTIPLY22_tree = (object)adaptor.Create(MULTIPLY22);
            			    		adaptor.AddChild(root_0, MULTIPLY22_tree);

            			    		PushFollow(FOLLOW_numericAtom_in_numeric_mult_div559);
            			    		numericAtom23 = numericAtom();
            			    		state._fsp--;

            			    		adaptor.AddChild(root_0, numericAtom23.Tree);
            			    		 // 7 / 2 * 3 runs left to right: 7/2 = 3 after truncation,
            			    		 // then 3*3 = 9.
            			    		 retval.value *=  (numericAtom23 != null ? numericAtom23.value : default(int)) ; DebugInfo("num mdm " + retval.value.ToString() + " (" +  (numericAtom21 != null ? numericAtom21.value : default(int)).ToString() +" * " + (numericAtom23 != null ? numericAtom23.value : default(int)).ToString() + ")"); 

            			    	}


            			    }
            			    break;
            			case 2 :
            			    // MonitorAntlr.g:104:13: ( DIVIDE numericAtom )
            			    {
            			    	// MonitorAntlr.g:104:13: ( DIVIDE numericAtom )
            			    	// MonitorAntlr.g:105:17: DIVIDE numericAtom
            			    	{
            			    		DIVIDE25=(IToken)Match(input,DIVIDE,FOLLOW_DIVIDE_in_numeric_mult_div568); 
            			    		DIVIDE25_tree = (object)adaptor.Create(DIVIDE25);
            			    		adaptor.AddChild(root_0, DIVIDE25_tree);

            			    		PushFollow(FOLLOW_numericAtom_in_numeric_mult_div572);
            			    		numericAtom26 = numericAtom();
            			    		state._fsp--;

            			    		adaptor.AddChild(root_0, numericAtom26.Tree);
            			    		 // Integer division truncates toward zero, so -7 / 2 is -3. A
            			    		 // zero divisor throws DivideByZeroException, which is not a
            			    		 // RecognitionException, so the catch below does not take it
            			    		 // and it leaves the parser.
            			    		 retval.value /=  (numericAtom26 != null ? numericAtom26.value : default(int)) ; DebugInfo("num mdm " + retval.value.ToString() + " (" +  (numericAtom21 != null ? numericAtom21.value : default(int)).ToString() +" / " + (numericAtom26 != null ? numericAtom26.value : default(int)).ToString() + ")"); 

            			    	}


            			    }
            			    break;
            			case 3 :
            			    // MonitorAntlr.g:109:13: ( MODULUS numericAtom )
            			    {
            			    	// MonitorAntlr.g:109:13: ( MODULUS numericAtom )
            			    	// MonitorAntlr.g:110:17: MODULUS numericAtom
            			    	{
            			    		MODULUS28=(IToken)Match(input,MODULUS,FOLLOW_MODULUS_in_numeric_mult_div581); 
            			    		MODULUS28_tree = (object)adaptor.Create(MODULUS28);
            			    		adaptor.AddChild(root_0, MODULUS28_tree);

            			    		PushFollow(FOLLOW_numericAtom_in_numeric_mult_div585);
            			    		numericAtom29 = numericAtom();
            			    		state._fsp--;

            			    		adaptor.AddChild(root_0, numericAtom29.Tree);
            			    		 // The remainder takes the sign of the left operand: -7 % 3 is
            			    		 // -1 and 7 % -3 is 1. A zero divisor throws, as for DIVIDE.
            			    		 retval.value %=  (numericAtom29 != null ? numericAtom29.value : default(int)) ; DebugInfo("num mdm " + retval.value.ToString() + " (" +  (numericAtom21 != null ? numericAtom21.value : default(int)).ToString() +" %% " + (numericAtom29 != null ? numericAtom29.value : default(int)).ToString() + ")"); 

            			    	}


            			    }
            			    break;

            			default:
            			    goto loop7;
            	    }
            	} while (true);

            	loop7:
            		;	// Stops C# compiler whinging that label 'loop7' has no statements

            }

            	retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div549 = new BitSet(new ulong[]{0x0000000000070002UL});
    static public readonly BitSet FOLLOW_MULTIPLY_in_numeric_mult_div555 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div559 = new BitSet(new ulong[]{0x0000000000070002UL});
    static public readonly BitSet FOLLOW_DIVIDE_in_numeric_mult_div568 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div572 = new BitSet(new ulong[]{0x0000000000070002UL});
    static public readonly BitSet FOLLOW_MODULUS_in_numeric_mult_div581 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div585 = new BitSet(new ulong[]{0x0000000000070002UL});


    public class numericAtom_return : ParserRuleReturnScope<IToken>
    {
        public int value;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "numericAtom"
    // MonitorAntlr.g:117:1: numericAtom returns [int value] : ( INT | HEX | 'CURRENT' LPAREN current= INT RPAREN | 'MAX' LPAREN current= INT RPAREN | 'MIN' LPAREN current= INT RPAREN | 'BOUNDARY' LPAREN current= INT RPAREN | 'SYMBOL' LPAREN symbol= INT RPAREN | driveCode | LPAREN numeric RPAREN | STRING );
    public MonitorAntlrParser.numericAtom_return numericAtom()
    {   
        // Operand level: the first token alone picks the alternative, which yields a literal, an
        // evaluator value, a DRIVE_CODE value, a parenthesised sub-expression or a string. No
        // alternative starts with SUBTRACT, so a leading minus falls to the default branch.
        MonitorAntlrParser.numericAtom_return retval = new MonitorAntlrParser.numericAtom_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken INT30 = null;
        IToken HEX31 = null;
        IToken string_literal32 = null;
        IToken LPAREN33 = null;
        IToken current = null;
        IToken RPAREN34 = null;
        IToken string_literal35 = null;
        IToken LPAREN36 = null;
        IToken RPAREN37 = null;
        IToken string_literal38 = null;
        IToken LPAREN39 = null;
        IToken RPAREN40 = null;
        IToken string_literal41 = null;
        IToken LPAREN42 = null;
        IToken RPAREN43 = null;
        IToken string_literal44 = null;
        IToken LPAREN45 = null;
        IToken symbol = null;
        IToken RPAREN46 = null;
        IToken LPAREN48 = null;
        IToken RPAREN50 = null;
        IToken STRING51 = null;
        MonitorAntlrParser.driveCode_return driveCode47 = default(MonitorAntlrParser.driveCode_return);

        MonitorAntlrParser.numeric_return numeric49 = default(MonitorAntlrParser.numeric_return);

        object INT30_tree=null;
        object HEX31_tree=null;
        object string_literal32_tree=null;
        object LPAREN33_tree=null;
        object current_tree=null;
        object RPAREN34_tree=null;
        object string_literal35_tree=null;
        object LPAREN36_tree=null;
        object RPAREN37_tree=null;
        object string_literal38_tree=null;
        object LPAREN39_tree=null;
        object RPAREN40_tree=null;
        object string_literal41_tree=null;
        object LPAREN42_tree=null;
        object RPAREN43_tree=null;
        object string_literal44_tree=null;
        object LPAREN45_tree=null;
        object symbol_tree=null;
        object RPAREN46_tree=null;
        object LPAREN48_tree=null;
        object RPAREN50_tree=null;
        object STRING51_tree=null;

         
        try 
    	{
            // MonitorAntlr.g:118:5: ( INT | HEX | 'CURRENT' LPAREN current= INT RPAREN | 'MAX' LPAREN current= INT RPAREN | 'MIN' LPAREN current= INT RPAREN | 'BOUNDARY' LPAREN current= INT RPAREN | 'SYMBOL' LPAREN symbol= INT RPAREN | driveCode | LPAREN numeric RPAREN | STRING )
            int alt8 = 10;
            // Each keyword case uses its raw type number from tokenNames, so these cases must
            // follow any renumbering of the literals.
            switch ( input.LA(1) ) 
            {
            case INT:
            	{
                alt8 = 1;
                }
                break;
            case HEX:
            	{
                alt8 = 2;
                }
                break;
            case 29:
            	{
                alt8 = 3;
                }
                break;
            case 30:
            	{
                alt8 = 4;
                }
                break;
            case 31:
            	{
                alt8 = 5;
                }
                break;
            case 32:
            	{
                alt8 = 6;
                }
                break;
            case 33:
            	{
                alt8 = 7;
                }
                break;
            case 34:
            	{
                alt8 = 8;
                }
                break;
            case LPAREN:
            	{
                alt8 = 9;
                }
                break;
            case STRING:
            	{
                alt8 = 10;
                }
                break;
            	default:
            	    NoViableAltException nvae_d8s0 =
            	        new NoViableAltException("", 7, 0, input);

            	    // Thrown inside the try, so it reaches the catch: the error is reported, and
            	    // retval.value stays 0.
            	    throw nvae_d8s0;
            }

            switch (alt8) 
            {
                case 1 :
                    // MonitorAntlr.g:119:9: INT
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// The lookahead switch guarantees the token is INT, so this Match
                    	// succeeds.
                    	INT30=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom621); 
                    	INT30_tree = (object)adaptor.Create(INT30);
                    	adaptor.AddChild(root_0, INT30_tree);

                    	 // int.Parse reads the token text. Text past the Int32 range, such as
                    	 // 3000000000, throws OverflowException, which the RecognitionException
                    	 // catch does not take.
                    	 retval.value =  (INT30 != null ? int.Parse(INT30.Text) : default(int)) ; DebugInfo("INT " + (INT30 != null ? INT30.Text : null)); 

                    }
                    break;
                case 2 :
                    // MonitorAntlr.g:121:9: HEX
                    {
                    	root_0 = (object)adaptor.Nil();

                    	HEX31=(IToken)Match(input,HEX,FOLLOW_HEX_in_numericAtom631); 
                    	HEX31_tree = (object)adaptor.Create(HEX31);
                    	adaptor.AddChild(root_0, HEX31_tree);

                    	 // Hex text goes to TalleVex.ParseHexValue; its range and error
                    	 // handling are whatever that method does.
                    	 retval.value =  TalleVex.ParseHexValue((HEX31 != null ? HEX31.Text : null)) ; DebugInfo("HEX " + (HEX31 != null ? HEX31.Text : null)); 

                    }
                    break;
                case 3 :
                    // MonitorAntlr.g:123:9: 'CURRENT' LPAREN current= INT RPAREN
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal32=(IToken)Match(input,29,FOLLOW_29_in_numericAtom638); 
                    	string_literal32_tree = (object)adaptor.Create(string_literal32);
                    	adaptor.AddChild(root_0, string_literal32_tree);

                    	LPAREN33=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom640); 
                    	LPAREN33_tree = (object)adaptor.Create(LPAREN33);
                    	adaptor.AddChild(root_0, LPAREN33_tree);

                    	// The INT inside the parentheses is matched and kept in the tree, but the
                    	// value below does not use it, so CURRENT(1) and CURRENT(2) give the same
                    	// number.
                    	current=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom644); 
                    	current_tree = (object)adaptor.Create(current);
                    	adaptor.AddChild(root_0, current_tree);

                    	RPAREN34=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom646); 
                    	RPAREN34_tree = (object)adaptor.Create(RPAREN34);
                    	adaptor.AddChild(root_0, RPAREN34_tree);

                    	 // Reads evaluator.InternalValue when the atom is matched. With no
                    	 // evaluator set, the field is null, and this read throws
                    	 // NullReferenceException outside the catch.
                    	 retval.value =  evaluator.InternalValue; DebugInfo("CURRENT " + (current != null ? current.Text : null)); 

                    }
                    break;
                case 4 :
                    // MonitorAntlr.g:125:9: 'MAX' LPAREN current= INT RPAREN
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal35=(IToken)Match(input,30,FOLLOW_30_in_numericAtom653); 
                    	string_literal35_tree = (object)adaptor.Create(string_literal35);
                    	adaptor.AddChild(root_0, string_literal35_tree);

                    	LPAREN36=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom655); 
                    	LPAREN36_tree = (object)adaptor.Create(LPAREN36);
                    	adaptor.AddChild(root_0, LPAREN36_tree);

                    	current=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom659); 
                    	current_tree = (object)adaptor.Create(current);
                    	adaptor.AddChild(root_0, current_tree);

                    	RPAREN37=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom661); 
                    	RPAREN37_tree = (object)adaptor.Create(RPAREN37);
                    	adaptor.AddChild(root_0, RPAREN37_tree);

                    	 // MAX(n) yields evaluator.InternalMax, read when the atom is matched; n
                    	 // only goes into the tree and the trace text.
                    	 retval.value =  evaluator.InternalMax; DebugInfo("MAX " + (current != null ? current.Text : null)); 

                    }
                    break;
                case 5 :
                    // MonitorAntlr.g:127:9: 'MIN' LPAREN current= INT RPAREN
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal38=(IToken)Match(input,31,FOLLOW_31_in_numericAtom669); 
                    	string_literal38_tree = (object)adaptor.Create(string_literal38);
                    	adaptor.AddChild(root_0, string_literal38_tree);

                    	LPAREN39=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom671); 
                    	LPAREN39_tree = (object)adaptor.Create(LPAREN39);
                    	adaptor.AddChild(root_0, LPAREN39_tree);

                    	current=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom675); 
                    	current_tree = (object)adaptor.Create(current);
                    	adaptor.AddChild(root_0, current_tree);

                    	RPAREN40=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom677); 
                    	RPAREN40_tree = (object)adaptor.Create(RPAREN40);
                    	adaptor.AddChild(root_0, RPAREN40_tree);

                    	 // MIN(n) yields evaluator.InternalMin; as with MAX, the integer argument
                    	 // does not affect the value.
                    	 retval.value =  evaluator.InternalMin; DebugInfo("MIN " + (current != null ? current.Text : null)); 

                    }
                    break;
                case 6 :
                    // MonitorAntlr.g:129:9: 'BOUNDARY' LPAREN current= INT RPAREN
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal41=(IToken)Match(input,32,FOLLOW_32_in_numericAtom685); 
                    	string_literal41_tree = (object)adaptor.Create(string_literal41);
                    	adaptor.AddChild(root_0, string_literal41_tree);

                    	LPAREN42=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom687); 
                    	LPAREN42_tree = (object)adaptor.Create(LPAREN42);
                    	adaptor.AddChild(root_0, LPAREN42_tree);

                    	current=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom691); 
                    	current_tree = (object)adaptor.Create(current);
                    	adaptor.AddChild(root_0, current_tree);

                    	RPAREN43=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom693); 
                    	RPAREN43_tree = (object)adaptor.Create(RPAREN43);
                    	adaptor.AddChild(root_0, RPAREN43_tree);

                    	 // BOUNDARY(n) yields evaluator.BoundaryAndDecimal, read at match time;
                    	 // the argument is only matched and kept in the tree.
                    	 retval.value =  evaluator.BoundaryAndDecimal; DebugInfo("BOUNDARY " + (current != null ? current.Text : null)); 

                    }
                    break;
                case 7 :
                    // MonitorAntlr.g:131:9: 'SYMBOL' LPAREN symbol= INT RPAREN
                    {
                    	root_0 = (object)adaptor.Nil();

                    	string_literal44=(IToken)Match(input,33,FOLLOW_33_in_numericAtom700); 
                    	string_literal44_tree = (object)adaptor.Create(string_literal44);
                    	adaptor.AddChild(root_0, string_literal44_tree);

                    	LPAREN45=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom702); 
                    	LPAREN45_tree = (object)adaptor.Create(LPAREN45);
                    	adaptor.AddChild(root_0, LPAREN45_tree);

                    	symbol=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom706); 
                    	symbol_tree = (object)adaptor.Create(symbol);
                    	adaptor.AddChild(root_0, symbol_tree);

                    	RPAREN46=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom708); 
                    	RPAREN46_tree = (object)adaptor.Create(RPAREN46);
                    	adaptor.AddChild(root_0, RPAREN46_tree);

                    	 // SYMBOL(n) keeps its INT in symbol, which is used only for the trace
                    	 // text; the value is evaluator.Symbol.
                    	 retval.value =  evaluator.Symbol; DebugInfo("SYMBOL " + (symbol != null ? symbol.Text : null)); 

                    }
                    break;
                case 8 :
                    // MonitorAntlr.g:133:9: driveCode
                    {
                    	root_0 = (object)adaptor.Nil();

                    	PushFollow(FOLLOW_driveCode_in_numericAtom719);
                    	driveCode47 = driveCode();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, driveCode47.Tree);
                    	 // DRIVE_CODE goes through its own rule, whose result field is code rather
                    	 // than value, and that code is copied here.
                    	 retval.value =  (driveCode47 != null ? driveCode47.code : default(int)) ; 

                    }
                    break;
                case 9 :
                    // MonitorAntlr.g:134:9: LPAREN numeric RPAREN
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// The parentheses are matched but, unlike every other token in this rule,
                    	// not added to the tree; only the inner expression's tree is. The
                    	// recursion into numeric restarts at the lowest precedence, so (1 + 2) * 3
                    	// is 9.
                    	LPAREN48=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom728); 
                    	PushFollow(FOLLOW_numeric_in_numericAtom733);
                    	numeric49 = numeric();
                    	state._fsp--;

                    	adaptor.AddChild(root_0, numeric49.Tree);
                    	RPAREN50=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom735); 
                    	 // The inner value is taken after RPAREN is matched, so nested groups such
                    	 // as ((4)) return 4 through two numeric calls.
                    	 retval.value =  (numeric49 != null ? numeric49.value : default(int)) ; DebugInfo("Bracketed expr " + (numeric49 != null ? numeric49.value : default(int)).ToString()); 

                    }
                    break;
                case 10 :
                    // MonitorAntlr.g:136:9: STRING
                    {
                    	root_0 = (object)adaptor.Nil();

                    	STRING51=(IToken)Match(input,STRING,FOLLOW_STRING_in_numericAtom747); 
                    	STRING51_tree = (object)adaptor.Create(STRING51);
                    	adaptor.AddChild(root_0, STRING51_tree);

                    	 // No value is assigned, so a STRING atom counts as the default 0: "x" + 5
                    	 // is 5 and "x" * 5 is 0.
                    	 DebugInfo("UNKNOWN VAL " + (STRING51 != null ? STRING51.Text : null));  DebugInfo("numeric atom" + retval.value.ToString()); 

                    }
                    break;

            }
            // Every alternative reaches this point, so the end token is marked before the tree is
            // finalised.
            retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_INT_in_numericAtom621 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_HEX_in_numericAtom631 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_29_in_numericAtom638 = new BitSet(new ulong[]{0x0000000000200000UL});
    static public readonly BitSet FOLLOW_LPAREN_in_numericAtom640 = new BitSet(new ulong[]{0x0000000001000000UL});
    static public readonly BitSet FOLLOW_INT_in_numericAtom644 = new BitSet(new ulong[]{0x0000000000400000UL});
    static public readonly BitSet FOLLOW_RPAREN_in_numericAtom646 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_30_in_numericAtom653 = new BitSet(new ulong[]{0x0000000000200000UL});
    static public readonly BitSet FOLLOW_LPAREN_in_numericAtom655 = new BitSet(new ulong[]{0x0000000001000000UL});
    static public readonly BitSet FOLLOW_INT_in_numericAtom659 = new BitSet(new ulong[]{0x0000000000400000UL});
    static public readonly BitSet FOLLOW_RPAREN_in_numericAtom661 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_31_in_numericAtom669 = new BitSet(new ulong[]{0x0000000000200000UL});
    static public readonly BitSet FOLLOW_LPAREN_in_numericAtom671 = new BitSet(new ulong[]{0x0000000001000000UL});
    static public readonly BitSet FOLLOW_INT_in_numericAtom675 = new BitSet(new ulong[]{0x0000000000400000UL});
    static public readonly BitSet FOLLOW_RPAREN_in_numericAtom677 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_32_in_numericAtom685 = new BitSet(new ulong[]{0x0000000000200000UL});
    static public readonly BitSet FOLLOW_LPAREN_in_numericAtom687 = new BitSet(new ulong[]{0x0000000001000000UL});
    static public readonly BitSet FOLLOW_INT_in_numericAtom691 = new BitSet(new ulong[]{0x0000000000400000UL});
    static public readonly BitSet FOLLOW_RPAREN_in_numericAtom693 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_33_in_numericAtom700 = new BitSet(new ulong[]{0x0000000000200000UL});
    static public readonly BitSet FOLLOW_LPAREN_in_numericAtom702 = new BitSet(new ulong[]{0x0000000001000000UL});
    static public readonly BitSet FOLLOW_INT_in_numericAtom706 = new BitSet(new ulong[]{0x0000000000400000UL});
    static public readonly BitSet FOLLOW_RPAREN_in_numericAtom708 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_driveCode_in_numericAtom719 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_LPAREN_in_numericAtom728 = new BitSet(new ulong[]{0x00000007E7200000UL});
    static public readonly BitSet FOLLOW_numeric_in_numericAtom733 = new BitSet(new ulong[]{0x0000000000400000UL});
    static public readonly BitSet FOLLOW_RPAREN_in_numericAtom735 = new BitSet(new ulong[]{0x0000000000000002UL});
    static public readonly BitSet FOLLOW_STRING_in_numericAtom747 = new BitSet(new ulong[]{0x0000000000000002UL});


    /// <summary>
    /// Result scope of driveCode. Its int field is named code, which numericAtom copies into its
    /// own value.
    /// </summary>
    public class driveCode_return : ParserRuleReturnScope<IToken>
    {
        public int code;
        private object tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = value; }
        }
    };

    // $ANTLR start "driveCode"
    // MonitorAntlr.g:144:1: driveCode returns [int code] : 'DRIVE_CODE' ;
    public MonitorAntlrParser.driveCode_return driveCode()
    {   
        // Matches the single 'DRIVE_CODE' keyword (type 34) and returns the evaluator's DriveCode.
        // Unlike the other keywords, it takes no parentheses or argument.
        MonitorAntlrParser.driveCode_return retval = new MonitorAntlrParser.driveCode_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken string_literal52 = null;

        object string_literal52_tree=null;

         
        try 
    	{
            // MonitorAntlr.g:145:5: ( 'DRIVE_CODE' )
            // MonitorAntlr.g:146:9: 'DRIVE_CODE'
            {
            	root_0 = (object)adaptor.Nil();

            	string_literal52=(IToken)Match(input,34,FOLLOW_34_in_driveCode774); 
            	string_literal52_tree = (object)adaptor.Create(string_literal52);
            	adaptor.AddChild(root_0, string_literal52_tree);

            	 // Read from the evaluator at match time, so the evaluator must be set before
            	 // parsing, and each parse sees the evaluator's DriveCode as it is then.
            	 retval.code =  evaluator.DriveCode; DebugInfo("DRIVE_CODE " + retval.code.ToString()); 

            }

            	retval.Stop = input.LT(-1);

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

        }
        catch (RecognitionException re) 
    	{
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }

    static public readonly BitSet FOLLOW_34_in_driveCode774 = new BitSet(new ulong[]{0x0000000000000002UL});

	// $ANTLR end "driveCode"


	private void InitializeCyclicDFAs()
	{
	}

     
    /// <summary>
    /// Indexed by token type: entries 0 to 3 are the runtime's reserved types, then come the named
    /// tokens in numeric order, then the six keyword literals at 29 to 34. A new token needs its
    /// name inserted at its type's index.
    /// </summary>
    public static readonly string[] tokenNames = new string[] {
        "<invalid>", 
        "<EOR>", 
        "<DOWN>", 
        "<UP>", 
        "BITWISE_OR", 
        "BITWISE_AND", 
        "XOR", 
        "EQ", 
        "NEQ", 
        "GT", 
        "LT", 
        "GTE", 
        "LTE", 
        "ASSIGN", 
        "ADD", 
        "SUBTRACT", 
        "MULTIPLY", 
        "DIVIDE", 
        "MODULUS", 
        "SHIFT_LEFT", 
        "SHIFT_RIGHT", 
        "LPAREN", 
        "RPAREN", 
        "SEMI", 
        "INT", 
        "HEX", 
        "STRING", 
        "COMMENT", 
        "WS", 
        "'CURRENT'", 
        "'MAX'", 
        "'MIN'", 
        "'BOUNDARY'", 
        "'SYMBOL'", 
        "'DRIVE_CODE'"
    };

    }
}
