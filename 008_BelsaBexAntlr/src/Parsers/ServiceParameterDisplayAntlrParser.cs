/*
 * Parses one integer expression and evaluates it in the same pass, building an ANTLR tree of the
 * matched tokens alongside the value. Control enters at output and descends by precedence from OR
 * through XOR, AND, shift, add/subtract and multiply/divide/modulus down to atoms, and each level
 * folds the values returned by the level below, so lower levels bind tighter. Keyword atoms ask
 * the evaluator given to SetEvaluator for live values, so SetEvaluator must run before parsing
 * input that contains them. All rules share the token stream, the recognizer state's follow stack
 * and the tree adaptor. On a recognition error a rule reports it, resynchronises and returns an
 * error node carrying whatever value it had reached.
 */
#pragma warning disable 168, 219
#pragma warning disable 162

using System;
using System.Collections.Generic;
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;


using Antlr.Runtime.Tree;

namespace  BelsaBex.Antlr.Parsers  {

	/// <summary>
	/// Every rule method works the same way: it creates a nil root, adds each matched token and
	/// each sub-rule's subtree to that root as siblings, and finishes with RulePostProcessing.
	/// Values travel upward in the rule's return scope object, not in the tree, so the tree is flat
	/// within a rule and has no operator-rooted nodes to walk for evaluation.
	/// </summary>
	public class ServiceParameterDisplayAntlrParser : global::Antlr.Runtime.Parser
	{
		/// <summary>
		/// Indexed by token type, so the order must stay in step with the constants below: index 16
		/// is "ADD" for ADD = 16, and index 33 is "'CURRENT'" for T__33 = 33. The recognizer uses
		/// these names when it formats error messages.
		/// </summary>
		public static readonly string[] tokenNames = new string[]
		{
			"<invalid>",
			"<EOR>",
			"<DOWN>",
			"<UP>",
			"LOGICAL_OR",
			"LOGICAL_AND",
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
			"TRUE",
			"FALSE",
			"COMMENT",
			"WS",
			"'CURRENT'",
			"'ABS'",
			"'DRIVE_CODE'",
			"'IS_KW'"
		};

		/// <summary>
		/// Token type codes; they must agree with the lexer that fills the token stream, because
		/// every lookahead test and Match call compares against these numbers.
		/// </summary>
		public const int ADD = 16;
		public const int BITWISE_OR = 6;
		public const int LT = 12;
		public const int SEMI = 25;
		public const int ASSIGN = 15;
		public const int SUBTRACT = 17;
		public const int INT = 26;
		public const int COMMENT = 31;
		public const int DIVIDE = 19;
		/// <summary>
		/// T__33 to T__36 are the four keyword literals, in the order 'CURRENT', 'ABS',
		/// 'DRIVE_CODE', 'IS_KW' given by tokenNames; numericAtom, driveCode and isKw test and
		/// match them by their bare numbers 33 to 36.
		/// </summary>
		public const int T__33 = 33;
		public const int T__34 = 34;
		public const int T__35 = 35;
		public const int T__36 = 36;
		public const int WS = 32;
		/// <summary>
		/// LA returns -1 at end of input. No rule here matches EOF, so output stops after one
		/// expression and leaves any trailing tokens unread without reporting an error.
		/// </summary>
		public const int EOF = -1;
		public const int MODULUS = 20;
		public const int LOGICAL_AND = 5;
		public const int LPAREN = 23;
		public const int TRUE = 29;
		public const int BITWISE_AND = 7;
		public const int SHIFT_LEFT = 21;
		public const int LOGICAL_OR = 4;
		public const int RPAREN = 24;
		public const int EQ = 9;
		public const int GT = 11;
		public const int SHIFT_RIGHT = 22;
		public const int GTE = 13;
		public const int STRING = 28;
		public const int XOR = 8;
		public const int MULTIPLY = 18;
		public const int HEX = 27;
		public const int FALSE = 30;
		public const int NEQ = 10;
		public const int LTE = 14;

		/// <summary>
		/// Null until SetEvaluator is called. The CURRENT, ABS, DRIVE_CODE and IS_KW paths call it
		/// directly; while it is null they throw NullReferenceException, which the rules'
		/// RecognitionException handlers do not catch.
		/// </summary>
		private IServiceParamFormatEvaluator evaluator;
		
	    /// <summary>
	    /// Convenience constructor: gives the parser a fresh RecognizerSharedState, so its follow
	    /// stack and error flags are not shared with any other recognizer.
	    /// </summary>
	    public ServiceParameterDisplayAntlrParser(ITokenStream input)
			: this(input, new RecognizerSharedState()) {
	    }

	    

		/// <summary>
		/// Defaults to CommonTreeAdaptor. Field initializers run before the constructor body, so
		/// the adaptor is ready before any rule can be called.
		/// </summary>
		protected ITreeAdaptor adaptor = new CommonTreeAdaptor();

		/// <summary>
		/// Replace the adaptor before calling output. Every rule reads this field each time it
		/// creates or joins a node, so a change partway through a parse would build one tree from
		/// two adaptors' nodes.
		/// </summary>
		public ITreeAdaptor TreeAdaptor
		{
			get { return this.adaptor; }
			set {
				this.adaptor = value;
			}
		}
		
		/// <summary>
		/// The base class stores the stream and the shared state. The state's follow stack (_fsp)
		/// is pushed and popped around every sub-rule call in this class.
		/// </summary>
		public ServiceParameterDisplayAntlrParser(ITokenStream input, RecognizerSharedState state)
			: base(input, state) {
			// The body is empty: each decision in this parser is made on one token of lookahead,
			// so there are no cyclic DFA tables to set up.
			InitializeCyclicDFAs();
			 
	    }
		

		
	

		/// <summary>
		/// The recognizer reads this when it builds error messages, so it must return the same
		/// array the token type constants index into.
		/// </summary>
		public override string[] TokenNames {
			get {  return ServiceParameterDisplayAntlrParser.tokenNames; }
		}

		/// <summary>
		/// Reports the grammar source name that the library attaches to diagnostics. It is a fixed
		/// string, and no rule in this class reads it.
		/// </summary>
		public override string GrammarFileName {
			get { return "D:\\Project\\OTS\\Version Control\\IxviVel Studio - HS\\TalleVex\\ServiceParameterDisplayAntlr.g"; }
		}



	    /// <summary>
	    /// Call this before output whenever the input may contain CURRENT, ABS, DRIVE_CODE or
	    /// IS_KW. The field is read at each use, so a different evaluator can be set between
	    /// parses.
	    /// </summary>
	    public void SetEvaluator(IServiceParamFormatEvaluator e)
	    {
	            evaluator = e;
	    }
		
	    /// <summary>
	    /// The body is empty, so these calls have no effect, but every caller still builds its
	    /// message string, including the ToString calls, before it calls this.
	    /// </summary>
	    void DebugInfo(String s)
	    {
	    }

	    
	    /// <summary>
	    /// Return scope of the entry rule; Start and Stop come from the base class and bound the
	    /// tokens the rule consumed.
	    /// </summary>
	    public class output_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// The expression's int result boxed as object; it stays null if an error is caught
	    	/// before the assignment.
	    	/// </summary>
	    	public object o;
	    	private object tree;
		    /// <summary>
		    /// Typed as object so that nodes from any ITreeAdaptor fit; with the default adaptor it
		    /// holds a CommonTree or an error node.
		    /// </summary>
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "output"
		// ServiceParameterDisplayAntlr.g:69:1: output returns [ object o ] : numeric ;
		public ServiceParameterDisplayAntlrParser.output_return output()
		{   
			// Entry rule: evaluates a single numeric expression and boxes the result into o. It
			// does not require end of input afterward, so for the tokens 1 2 it returns 1 and
			// leaves 2 in the stream.
			ServiceParameterDisplayAntlrParser.output_return retval = new ServiceParameterDisplayAntlrParser.output_return();
			// The first token of the rule; together with Stop it sets the token span of the
			// finished tree or of an error node.
			retval.Start = input.LT(1);

			object root_0 = null;

			ServiceParameterDisplayAntlrParser.numeric_return numeric1 = default(ServiceParameterDisplayAntlrParser.numeric_return);



			try 
			{
			    // ServiceParameterDisplayAntlr.g:70:3: ( numeric )
			    // ServiceParameterDisplayAntlr.g:70:5: numeric
			    {
			    	// The nil root collects this rule's children; RulePostProcessing later drops
			    	// it, so a single child becomes the rule's tree by itself.
			    	root_0 = (object)adaptor.Nil();

			    	// PushFollow records what may follow this call so that error recovery inside
			    	// the callee knows where to resynchronise. The decrement after the call pops
			    	// it again, and each push must be matched by exactly one pop or later recovery
			    	// will use stale sets.
			    	PushFollow(FOLLOW_numeric_in_output309);
			    	numeric1 = numeric();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric1.Tree);
			    	// The callee always returns a scope object, so in practice the value is taken
			    	// from it and the 0 fallback is not used.
			    	retval.o = (numeric1 != null ? numeric1.value : default(int));
			    	DebugInfo("numeric " + (numeric1 != null ? numeric1.value : default(int)).ToString());

			    }

			    // LT(-1) is the last token consumed. It marks the end of the rule's span,
			    // including tokens skipped during inline repair.
			    retval.Stop = input.LT(-1);

			    // RulePostProcessing collapses the nil root: if it has a single child, that child
			    // becomes the tree. SetTokenBoundaries then stamps the Start to Stop span on it.
			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				// Only RecognitionException is handled. ReportError records the problem, Recover
				// skips tokens until one that can follow an enclosing rule, and the tree becomes
				// an error node spanning from Start to the last consumed token. Other exceptions,
				// such as those from int.Parse or division by zero, pass straight out.
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "output"
	    public class numeric_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Result of the whole expression below output; it is copied unchanged from numeric_or.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric"
		// ServiceParameterDisplayAntlr.g:74:1: numeric returns [ int value ] : numeric_or ;
		public ServiceParameterDisplayAntlrParser.numeric_return numeric()
		{   
			// Pass-through level that starts the precedence chain. numericAtom and ABS re-enter
			// here for parenthesised sub-expressions, so each pair of parentheses restarts at the
			// loosest operator, OR.
			ServiceParameterDisplayAntlrParser.numeric_return retval = new ServiceParameterDisplayAntlrParser.numeric_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			ServiceParameterDisplayAntlrParser.numeric_or_return numeric_or2 = default(ServiceParameterDisplayAntlrParser.numeric_or_return);



			try 
			{
			    // ServiceParameterDisplayAntlr.g:75:3: ( numeric_or )
			    // ServiceParameterDisplayAntlr.g:75:5: numeric_or
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numeric_or_in_numeric329);
			    	numeric_or2 = numeric_or();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric_or2.Tree);
			    	// Copies the OR level's value unchanged. Any error inside numeric_or was
			    	// already caught there, so this still receives a value, which may be partial.
			    	retval.value = (numeric_or2 != null ? numeric_or2.value : default(int));
			    	DebugInfo("numeric " + (numeric_or2 != null ? numeric_or2.value : default(int)).ToString());

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric"
	    public class numeric_or_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Running result of the OR chain, built left to right.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric_or"
		// ServiceParameterDisplayAntlr.g:80:1: numeric_or returns [int value] : numeric_xor ( BITWISE_OR numeric_xor )* ;
		public ServiceParameterDisplayAntlrParser.numeric_or_return numeric_or()
		{   
			// Folds BITWISE_OR left to right over XOR-level operands. For 1 | 2 | 4 the value goes
			// 1, then 3, then 7.
			ServiceParameterDisplayAntlrParser.numeric_or_return retval = new ServiceParameterDisplayAntlrParser.numeric_or_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken BITWISE_OR4 = null;
			ServiceParameterDisplayAntlrParser.numeric_xor_return numeric_xor3 = default(ServiceParameterDisplayAntlrParser.numeric_xor_return);

			ServiceParameterDisplayAntlrParser.numeric_xor_return numeric_xor5 = default(ServiceParameterDisplayAntlrParser.numeric_xor_return);


			object BITWISE_OR4_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:81:3: ( numeric_xor ( BITWISE_OR numeric_xor )* )
			    // ServiceParameterDisplayAntlr.g:81:7: numeric_xor ( BITWISE_OR numeric_xor )*
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numeric_xor_in_numeric_or351);
			    	numeric_xor3 = numeric_xor();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric_xor3.Tree);
			    	// The first operand seeds the running value; each later operand is ORed into
			    	// it.
			    	retval.value = (numeric_xor3 != null ? numeric_xor3.value : default(int));
			    	// ServiceParameterDisplayAntlr.g:82:5: ( BITWISE_OR numeric_xor )*
			    	for (;;)
			    	{
			    	    // alt1 = 2 means "leave the loop". Only a BITWISE_OR as the next token
			    	    // selects another round, so any other token ends the chain without being
			    	    // consumed.
			    	    int alt1 = 2;
			    	    int LA1_0 = input.LA(1);

			    	    if ( (LA1_0 == BITWISE_OR) )
			    	    {
			    	        alt1 = 1;
			    	    }

			    	    if (alt1 != 1)
			    	        break;

			    	    switch (alt1) 
			    		{
			    			case 1 :
			    			    // ServiceParameterDisplayAntlr.g:82:7: BITWISE_OR numeric_xor
			    			    {
			    			    	// Match either repairs a single missing or extra token inline
			    			    	// or throws a RecognitionException. The operator token then
			    			    	// becomes a sibling child of the same root, so the tree stays
			    			    	// flat.
			    			    	BITWISE_OR4=(IToken)Match(input,BITWISE_OR,FOLLOW_BITWISE_OR_in_numeric_or359); 
			    			    		BITWISE_OR4_tree = (object)adaptor.Create(BITWISE_OR4);
			    			    		adaptor.AddChild(root_0, BITWISE_OR4_tree);

			    			    	PushFollow(FOLLOW_numeric_xor_in_numeric_or363);
			    			    	numeric_xor5 = numeric_xor();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numeric_xor5.Tree);
			    			    	// OR-assign into the running value, so for each operand the
			    			    	// earlier bits are kept.
			    			    	retval.value |= (numeric_xor5 != null ? numeric_xor5.value : default(int));
			    			    	DebugInfo("num or " + retval.value.ToString() + " (" + (numeric_xor3 != null ? numeric_xor3.value : default(int)).ToString() + " | " + (numeric_xor5 != null ? numeric_xor5.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    	    }
			    	}

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric_or"
	    public class numeric_xor_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Running result of the XOR chain, built left to right.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric_xor"
		// ServiceParameterDisplayAntlr.g:87:1: numeric_xor returns [int value] : numeric_and ( XOR numeric_and )* ;
		public ServiceParameterDisplayAntlrParser.numeric_xor_return numeric_xor()
		{   
			// Folds XOR left to right over AND-level operands, binding tighter than OR. For 2 ^ 3
			// ^ 1 the value goes 2, then 1, then 0.
			ServiceParameterDisplayAntlrParser.numeric_xor_return retval = new ServiceParameterDisplayAntlrParser.numeric_xor_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken XOR7 = null;
			ServiceParameterDisplayAntlrParser.numeric_and_return numeric_and6 = default(ServiceParameterDisplayAntlrParser.numeric_and_return);

			ServiceParameterDisplayAntlrParser.numeric_and_return numeric_and8 = default(ServiceParameterDisplayAntlrParser.numeric_and_return);


			object XOR7_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:88:3: ( numeric_and ( XOR numeric_and )* )
			    // ServiceParameterDisplayAntlr.g:88:7: numeric_and ( XOR numeric_and )*
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numeric_and_in_numeric_xor392);
			    	numeric_and6 = numeric_and();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric_and6.Tree);
			    	// The first AND-level operand seeds the value; each later operand is XORed in.
			    	retval.value = (numeric_and6 != null ? numeric_and6.value : default(int));
			    	// ServiceParameterDisplayAntlr.g:89:5: ( XOR numeric_and )*
			    	for (;;)
			    	{
			    	    // alt2 = 2 means exit. The loop only continues on XOR, so a BITWISE_OR is
			    	    // left for numeric_or to consume.
			    	    int alt2 = 2;
			    	    int LA2_0 = input.LA(1);

			    	    if ( (LA2_0 == XOR) )
			    	    {
			    	        alt2 = 1;
			    	    }

			    	    if (alt2 != 1)
			    	        break;

			    	    switch (alt2) 
			    		{
			    			case 1 :
			    			    // ServiceParameterDisplayAntlr.g:89:7: XOR numeric_and
			    			    {
			    			    	XOR7=(IToken)Match(input,XOR,FOLLOW_XOR_in_numeric_xor398); 
			    			    		XOR7_tree = (object)adaptor.Create(XOR7);
			    			    		adaptor.AddChild(root_0, XOR7_tree);

			    			    	PushFollow(FOLLOW_numeric_and_in_numeric_xor402);
			    			    	numeric_and8 = numeric_and();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numeric_and8.Tree);
			    			    	// XOR-assign: with 5 ^ 5 the running value returns to 0.
			    			    	retval.value ^= (numeric_and8 != null ? numeric_and8.value : default(int));
			    			    	DebugInfo("num xor " + retval.value.ToString() + " (" + (numeric_and6 != null ? numeric_and6.value : default(int)).ToString() + " ^ " + (numeric_and8 != null ? numeric_and8.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    	    }
			    	}

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric_xor"
	    public class numeric_and_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Running result of the AND chain, built left to right.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric_and"
		// ServiceParameterDisplayAntlr.g:95:1: numeric_and returns [int value] : numeric_shift ( BITWISE_AND numeric_shift )* ;
		public ServiceParameterDisplayAntlrParser.numeric_and_return numeric_and()
		{   
			// Folds BITWISE_AND left to right over shift-level operands. For 7 & 6 & 3 the value
			// goes 7, then 6, then 2.
			ServiceParameterDisplayAntlrParser.numeric_and_return retval = new ServiceParameterDisplayAntlrParser.numeric_and_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken BITWISE_AND10 = null;
			ServiceParameterDisplayAntlrParser.numeric_shift_return numeric_shift9 = default(ServiceParameterDisplayAntlrParser.numeric_shift_return);

			ServiceParameterDisplayAntlrParser.numeric_shift_return numeric_shift11 = default(ServiceParameterDisplayAntlrParser.numeric_shift_return);


			object BITWISE_AND10_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:96:3: ( numeric_shift ( BITWISE_AND numeric_shift )* )
			    // ServiceParameterDisplayAntlr.g:96:6: numeric_shift ( BITWISE_AND numeric_shift )*
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numeric_shift_in_numeric_and429);
			    	numeric_shift9 = numeric_shift();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric_shift9.Tree);
			    	// The first shift-level operand seeds the value; each later operand is ANDed
			    	// into it.
			    	retval.value = (numeric_shift9 != null ? numeric_shift9.value : default(int));
			    					DebugInfo("num and " + retval.value.ToString());
			    	// ServiceParameterDisplayAntlr.g:99:5: ( BITWISE_AND numeric_shift )*
			    	for (;;)
			    	{
			    	    // alt3 = 2 means exit. Only BITWISE_AND continues; XOR and OR tokens are
			    	    // left for the enclosing rules.
			    	    int alt3 = 2;
			    	    int LA3_0 = input.LA(1);

			    	    if ( (LA3_0 == BITWISE_AND) )
			    	    {
			    	        alt3 = 1;
			    	    }

			    	    if (alt3 != 1)
			    	        break;

			    	    switch (alt3) 
			    		{
			    			case 1 :
			    			    // ServiceParameterDisplayAntlr.g:99:7: BITWISE_AND numeric_shift
			    			    {
			    			    	BITWISE_AND10=(IToken)Match(input,BITWISE_AND,FOLLOW_BITWISE_AND_in_numeric_and436); 
			    			    		BITWISE_AND10_tree = (object)adaptor.Create(BITWISE_AND10);
			    			    		adaptor.AddChild(root_0, BITWISE_AND10_tree);

			    			    	PushFollow(FOLLOW_numeric_shift_in_numeric_and440);
			    			    	numeric_shift11 = numeric_shift();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numeric_shift11.Tree);
			    			    	// AND-assign into the running value. An operand of 0 forces
			    			    	// the result to 0 from that point on.
			    			    	retval.value &= (numeric_shift11 != null ? numeric_shift11.value : default(int));
			    			    	DebugInfo("num and " + retval.value.ToString() + " (" + (numeric_shift9 != null ? numeric_shift9.value : default(int)).ToString() + " & " + (numeric_shift11 != null ? numeric_shift11.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    	    }
			    	}

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric_and"
	    public class numeric_shift_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Result after at most one shift.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric_shift"
		// ServiceParameterDisplayAntlr.g:104:1: numeric_shift returns [int value] : numeric_add_sub ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )? ;
		public ServiceParameterDisplayAntlrParser.numeric_shift_return numeric_shift()
		{   
			// Unlike the other binary levels this one has no loop: at most one shift is applied.
			// For 1 << 2 << 3 it returns 4 and leaves "<< 3" unread, because none of the enclosing
			// rules looks for shift tokens, so output returns 4.
			ServiceParameterDisplayAntlrParser.numeric_shift_return retval = new ServiceParameterDisplayAntlrParser.numeric_shift_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken SHIFT_LEFT13 = null;
			IToken SHIFT_RIGHT14 = null;
			ServiceParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub12 = default(ServiceParameterDisplayAntlrParser.numeric_add_sub_return);

			ServiceParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub15 = default(ServiceParameterDisplayAntlrParser.numeric_add_sub_return);


			object SHIFT_LEFT13_tree=null;
			object SHIFT_RIGHT14_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:105:3: ( numeric_add_sub ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )? )
			    // ServiceParameterDisplayAntlr.g:105:6: numeric_add_sub ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )?
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift465);
			    	numeric_add_sub12 = numeric_add_sub();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric_add_sub12.Tree);
			    	// The left operand seeds the value; it is returned unchanged when no shift
			    	// follows.
			    	retval.value = (numeric_add_sub12 != null ? numeric_add_sub12.value : default(int));
			    	// ServiceParameterDisplayAntlr.g:106:5: ( ( SHIFT_LEFT | SHIFT_RIGHT ) numeric_add_sub )?
			    	int alt5 = 3;
			    	int LA5_0 = input.LA(1);

			    	if ( (LA5_0 == SHIFT_LEFT) )
			    	{
			    	    alt5 = 1;
			    	}
			    	else if ( (LA5_0 == SHIFT_RIGHT) )
			    	{
			    	    alt5 = 2;
			    	}


			    	switch (alt5) 
			    	{
			    		case 1 :
			    		    // ServiceParameterDisplayAntlr.g:106:7: SHIFT_LEFT numeric_add_sub
			    		    {
			    		    	// Consumes the operator token and adds it as a flat sibling child,
			    		    	// then parses the shift count as a full add/subtract expression,
			    		    	// so 1 << 1 + 2 gives 8.
			    		    	SHIFT_LEFT13=(IToken)Match(input,SHIFT_LEFT,FOLLOW_SHIFT_LEFT_in_numeric_shift471); 
			    		    		SHIFT_LEFT13_tree = (object)adaptor.Create(SHIFT_LEFT13);
			    		    		adaptor.AddChild(root_0, SHIFT_LEFT13_tree);

			    		    	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift475);
			    		    	numeric_add_sub15 = numeric_add_sub();
			    		    	state._fsp--;

			    		    	adaptor.AddChild(root_0, numeric_add_sub15.Tree);
			    		    	// C# masks an int shift count to its low five bits, so 1 << 33
			    		    	// gives 2 and 1 << -1 gives int.MinValue.
			    		    	retval.value <<=(numeric_add_sub15 != null ? numeric_add_sub15.value : default(int));
			    		    	DebugInfo("num shift " + retval.value.ToString() + " (" + (numeric_add_sub12 != null ? numeric_add_sub12.value : default(int)).ToString() + " << " + (numeric_add_sub15 != null ? numeric_add_sub15.value : default(int)).ToString() + ")");

			    		    }
			    		    break;
			    		case 2 :
			    		    // ServiceParameterDisplayAntlr.g:108:7: SHIFT_RIGHT numeric_add_sub
			    		    {
			    		    	SHIFT_RIGHT14=(IToken)Match(input,SHIFT_RIGHT,FOLLOW_SHIFT_RIGHT_in_numeric_shift487); 
			    		    		SHIFT_RIGHT14_tree = (object)adaptor.Create(SHIFT_RIGHT14);
			    		    		adaptor.AddChild(root_0, SHIFT_RIGHT14_tree);

			    		    	PushFollow(FOLLOW_numeric_add_sub_in_numeric_shift491);
			    		    	numeric_add_sub15 = numeric_add_sub();
			    		    	state._fsp--;

			    		    	adaptor.AddChild(root_0, numeric_add_sub15.Tree);
			    		    	// On int, >> is an arithmetic shift that copies the sign bit: -8
			    		    	// >> 1 gives -4, and -1 >> 5 stays -1. The count is masked to five
			    		    	// bits, as for <<.
			    		    	retval.value >>=(numeric_add_sub15 != null ? numeric_add_sub15.value : default(int));
			    		    	DebugInfo("num shift " + retval.value.ToString() + " (" + (numeric_add_sub12 != null ? numeric_add_sub12.value : default(int)).ToString() + " >> " + (numeric_add_sub15 != null ? numeric_add_sub15.value : default(int)).ToString() + ")");

			    		    }
			    		    break;
			    	}

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric_shift"
	    public class numeric_add_sub_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Running sum or difference, built left to right.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric_add_sub"
		// ServiceParameterDisplayAntlr.g:115:1: numeric_add_sub returns [int value] : numeric_mult_div ( ADD numeric_mult_div | SUBTRACT numeric_mult_div )* ;
		public ServiceParameterDisplayAntlrParser.numeric_add_sub_return numeric_add_sub()
		{   
			// Folds ADD and SUBTRACT left to right over multiply-level operands, so 10 - 3 - 2
			// goes 10, then 7, then 5, and does not give 9.
			ServiceParameterDisplayAntlrParser.numeric_add_sub_return retval = new ServiceParameterDisplayAntlrParser.numeric_add_sub_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken ADD17 = null;
			IToken SUBTRACT19 = null;
			ServiceParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div16 = default(ServiceParameterDisplayAntlrParser.numeric_mult_div_return);

			ServiceParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div18 = default(ServiceParameterDisplayAntlrParser.numeric_mult_div_return);


			object ADD17_tree=null;
			object SUBTRACT19_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:116:3: ( numeric_mult_div ( ADD numeric_mult_div | SUBTRACT numeric_mult_div )* )
			    // ServiceParameterDisplayAntlr.g:116:7: numeric_mult_div ( ADD numeric_mult_div | SUBTRACT numeric_mult_div )*
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub521);
			    	numeric_mult_div16 = numeric_mult_div();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numeric_mult_div16.Tree);
			    	// The first multiply-level operand seeds the running value.
			    	retval.value = (numeric_mult_div16 != null ? numeric_mult_div16.value : default(int));
			    	// ServiceParameterDisplayAntlr.g:117:5: ( ADD numeric_mult_div | SUBTRACT numeric_mult_div )*
			    	for (;;)
			    	{
			    	    // alt6 = 3 means exit. ADD selects case 1 and SUBTRACT case 2; any other
			    	    // token ends the chain.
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

			    	    if (alt6 == 3)
			    	        break;

			    	    switch (alt6) 
			    		{
			    			case 1 :
			    			    // ServiceParameterDisplayAntlr.g:117:7: ADD numeric_mult_div
			    			    {
			    			    	ADD17=(IToken)Match(input,ADD,FOLLOW_ADD_in_numeric_add_sub527); 
			    			    		ADD17_tree = (object)adaptor.Create(ADD17);
			    			    		adaptor.AddChild(root_0, ADD17_tree);

			    			    	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub531);
			    			    	numeric_mult_div18 = numeric_mult_div();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numeric_mult_div18.Tree);
			    			    	// Overflow wraps in C#'s default unchecked context:
			    			    	// int.MaxValue + 1 becomes int.MinValue.
			    			    	retval.value += (numeric_mult_div18 != null ? numeric_mult_div18.value : default(int));
			    			    	DebugInfo("num add " + retval.value.ToString() + " (" + (numeric_mult_div16 != null ? numeric_mult_div16.value : default(int)).ToString() + " + " + (numeric_mult_div18 != null ? numeric_mult_div18.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    			case 2 :
			    			    // ServiceParameterDisplayAntlr.g:119:7: SUBTRACT numeric_mult_div
			    			    {
			    			    	SUBTRACT19=(IToken)Match(input,SUBTRACT,FOLLOW_SUBTRACT_in_numeric_add_sub540); 
			    			    		SUBTRACT19_tree = (object)adaptor.Create(SUBTRACT19);
			    			    		adaptor.AddChild(root_0, SUBTRACT19_tree);

			    			    	PushFollow(FOLLOW_numeric_mult_div_in_numeric_add_sub544);
			    			    	numeric_mult_div18 = numeric_mult_div();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numeric_mult_div18.Tree);
			    			    	// Subtracts from the running value, not from the first operand
			    			    	// alone; for 10 - 3 - 2 the step reads 7 - 2.
			    			    	retval.value-=(numeric_mult_div18 != null ? numeric_mult_div18.value : default(int));
			    			    	DebugInfo("num sub " + retval.value.ToString() + " (" + (numeric_mult_div16 != null ? numeric_mult_div16.value : default(int)).ToString() + " - " + (numeric_mult_div18 != null ? numeric_mult_div18.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    	    }
			    	}

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric_add_sub"
	    public class numeric_mult_div_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Running product, quotient or remainder, built left to right.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numeric_mult_div"
		// ServiceParameterDisplayAntlr.g:127:1: numeric_mult_div returns [int value] : numericAtom ( MULTIPLY numericAtom | DIVIDE numericAtom | MODULUS numericAtom )* ;
		public ServiceParameterDisplayAntlrParser.numeric_mult_div_return numeric_mult_div()
		{   
			// Folds MULTIPLY, DIVIDE and MODULUS left to right over atoms, the tightest binary
			// level. For 7 * 2 % 5 the value goes 7, then 14, then 4.
			ServiceParameterDisplayAntlrParser.numeric_mult_div_return retval = new ServiceParameterDisplayAntlrParser.numeric_mult_div_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken MULTIPLY22 = null;
			IToken DIVIDE24 = null;
			IToken MODULUS25 = null;
			ServiceParameterDisplayAntlrParser.numericAtom_return numericAtom21 = default(ServiceParameterDisplayAntlrParser.numericAtom_return);

			ServiceParameterDisplayAntlrParser.numericAtom_return numericAtom23 = default(ServiceParameterDisplayAntlrParser.numericAtom_return);


			object MULTIPLY22_tree=null;
			object DIVIDE24_tree=null;
			object MODULUS25_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:128:3: ( numericAtom ( MULTIPLY numericAtom | DIVIDE numericAtom | MODULUS numericAtom )* )
			    // ServiceParameterDisplayAntlr.g:128:7: numericAtom ( MULTIPLY numericAtom | DIVIDE numericAtom | MODULUS numericAtom )*
			    {
			    	root_0 = (object)adaptor.Nil();

			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div574);
			    	numericAtom21 = numericAtom();
			    	state._fsp--;

			    	adaptor.AddChild(root_0, numericAtom21.Tree);
			    	// The first atom seeds the running value.
			    	retval.value = (numericAtom21 != null ? numericAtom21.value : default(int));
			    	// ServiceParameterDisplayAntlr.g:129:5: ( MULTIPLY numericAtom | DIVIDE numericAtom | MODULUS numericAtom )*
			    	for (;;)
			    	{
			    	    // alt7 = 4 means exit; the switch picks 1, 2 or 3 for the three operators
			    	    // and leaves any other token for the outer rules.
			    	    int alt7 = 4;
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

			    	    if (alt7 == 4)
			    	        break;

			    	    switch (alt7) 
			    		{
			    			case 1 :
			    			    // ServiceParameterDisplayAntlr.g:129:7: MULTIPLY numericAtom
			    			    {
			    			    	MULTIPLY22=(IToken)Match(input,MULTIPLY,FOLLOW_MULTIPLY_in_numeric_mult_div580); 
			    			    		MULTIPLY22_tree = (object)adaptor.Create(MULTIPLY22);
			    			    		adaptor.AddChild(root_0, MULTIPLY22_tree);

			    			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div584);
			    			    	numericAtom23 = numericAtom();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numericAtom23.Tree);
			    			    	// Integer multiplication, which wraps on overflow in an
			    			    	// unchecked context: 65536 * 65536 gives 0.
			    			    	retval.value *= (numericAtom23 != null ? numericAtom23.value : default(int));
			    			    	DebugInfo("num mdm " + retval.value.ToString() + " (" + (numericAtom21 != null ? numericAtom21.value : default(int)).ToString() + " * " + (numericAtom23 != null ? numericAtom23.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    			case 2 :
			    			    // ServiceParameterDisplayAntlr.g:131:7: DIVIDE numericAtom
			    			    {
			    			    	DIVIDE24=(IToken)Match(input,DIVIDE,FOLLOW_DIVIDE_in_numeric_mult_div593); 
			    			    		DIVIDE24_tree = (object)adaptor.Create(DIVIDE24);
			    			    		adaptor.AddChild(root_0, DIVIDE24_tree);

			    			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div597);
			    			    	numericAtom23 = numericAtom();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numericAtom23.Tree);
			    			    	// Integer division truncates toward zero, so -7 / 2 gives -3.
			    			    	// A zero divisor throws DivideByZeroException, which is not a
			    			    	// RecognitionException and so escapes every rule.
			    			    	retval.value /= (numericAtom23 != null ? numericAtom23.value : default(int));
			    			    	DebugInfo("num mdm " + retval.value.ToString() + " (" + (numericAtom21 != null ? numericAtom21.value : default(int)).ToString() + " / " + (numericAtom23 != null ? numericAtom23.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    			case 3 :
			    			    // ServiceParameterDisplayAntlr.g:133:7: MODULUS numericAtom
			    			    {
			    			    	MODULUS25=(IToken)Match(input,MODULUS,FOLLOW_MODULUS_in_numeric_mult_div606); 
			    			    		MODULUS25_tree = (object)adaptor.Create(MODULUS25);
			    			    		adaptor.AddChild(root_0, MODULUS25_tree);

			    			    	PushFollow(FOLLOW_numericAtom_in_numeric_mult_div610);
			    			    	numericAtom23 = numericAtom();
			    			    	state._fsp--;

			    			    	adaptor.AddChild(root_0, numericAtom23.Tree);
			    			    	// The remainder takes the sign of the dividend: -7 % 3 gives
			    			    	// -1. A zero divisor throws DivideByZeroException here as
			    			    	// well.
			    			    	retval.value %= (numericAtom23 != null ? numericAtom23.value : default(int));
			    			    	DebugInfo("num mdm " + retval.value.ToString() + " (" + (numericAtom21 != null ? numericAtom21.value : default(int)).ToString() + " %% " + (numericAtom23 != null ? numericAtom23.value : default(int)).ToString() + ")");

			    			    }
			    			    break;
			    	    }
			    	}

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numeric_mult_div"
	    public class numericAtom_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// The atom's int value; it stays 0 on a recognition error or for a STRING atom.
	    	/// </summary>
	    	public int value;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "numericAtom"
		// ServiceParameterDisplayAntlr.g:139:1: numericAtom returns [int value] : ( INT | HEX | 'CURRENT' LPAREN INT RPAREN | 'ABS' LPAREN numeric RPAREN | driveCode | LPAREN numeric RPAREN | STRING );
		public ServiceParameterDisplayAntlrParser.numericAtom_return numericAtom()
		{   
			// Chooses one of seven atom forms from the next token alone. Any other token throws
			// NoViableAltException, which this rule's own handler catches, so the atom then yields
			// 0 and an error node; for example, a stray RPAREN where an atom is expected gives 0.
			ServiceParameterDisplayAntlrParser.numericAtom_return retval = new ServiceParameterDisplayAntlrParser.numericAtom_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken INT27 = null;
			IToken HEX28 = null;
			IToken string_literal29 = null;
			IToken LPAREN30 = null;
			IToken INT31 = null;
			IToken RPAREN32 = null;
			IToken string_literal33 = null;
			IToken LPAREN34 = null;
			IToken RPAREN36 = null;
			IToken LPAREN37 = null;
			IToken RPAREN39 = null;
			IToken STRING40 = null;
			ServiceParameterDisplayAntlrParser.numeric_return numeric35 = default(ServiceParameterDisplayAntlrParser.numeric_return);

			ServiceParameterDisplayAntlrParser.driveCode_return driveCode38 = default(ServiceParameterDisplayAntlrParser.driveCode_return);

			ServiceParameterDisplayAntlrParser.numeric_return numeric41 = default(ServiceParameterDisplayAntlrParser.numeric_return);


			object INT27_tree=null;
			object HEX28_tree=null;
			object string_literal29_tree=null;
			object LPAREN30_tree=null;
			object INT31_tree=null;
			object RPAREN32_tree=null;
			object string_literal33_tree=null;
			object LPAREN34_tree=null;
			object RPAREN36_tree=null;
			object LPAREN37_tree=null;
			object RPAREN39_tree=null;
			object STRING40_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:140:3: ( INT | HEX | 'CURRENT' LPAREN INT RPAREN | 'ABS' LPAREN numeric RPAREN | driveCode | LPAREN numeric RPAREN | STRING )
			    int alt8 = 7;
			    // A single-token switch is enough because each atom form begins with a different
			    // token type.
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
			    // 33, 34 and 35 are the keyword tokens 'CURRENT', 'ABS' and 'DRIVE_CODE'. 'IS_KW'
			    // (36) is not an atom, so here it takes the error branch.
			    case 33:
			    	{
			        alt8 = 3;
			        }
			        break;
			    case 34:
			    	{
			        alt8 = 4;
			        }
			        break;
			    case 35:
			    	{
			        alt8 = 5;
			        }
			        break;
			    case LPAREN:
			    	{
			        alt8 = 6;
			        }
			        break;
			    case STRING:
			    	{
			        alt8 = 7;
			        }
			        break;
			    	default:
			    	    // Thrown inside the try block on purpose, so it is reported and recovered
			    	    // by this rule's catch rather than escaping to the caller.
			    	    NoViableAltException nvae_d8s0 =
			    	        new NoViableAltException("", 7, 0, input);

			    	    throw nvae_d8s0;
			    }

			    switch (alt8) 
			    {
			        case 1 :
			            // ServiceParameterDisplayAntlr.g:140:5: INT
			            {
			            	root_0 = (object)adaptor.Nil();

			            	INT27=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom646); 
			            		INT27_tree = (object)adaptor.Create(INT27);
			            		adaptor.AddChild(root_0, INT27_tree);

			            	// int.Parse uses the current culture and throws OverflowException for
			            	// text beyond int range, such as 2147483648. That exception is not
			            	// caught by the rule's handler.
			            	retval.value = (INT27 != null ? int.Parse(INT27.Text) : default(int));
			            	DebugInfo("INT " + (INT27 != null ? INT27.Text : null));

			            }
			            break;
			        case 2 :
			            // ServiceParameterDisplayAntlr.g:142:5: HEX
			            {
			            	root_0 = (object)adaptor.Nil();

			            	HEX28=(IToken)Match(input,HEX,FOLLOW_HEX_in_numericAtom656); 
			            		HEX28_tree = (object)adaptor.Create(HEX28);
			            		adaptor.AddChild(root_0, HEX28_tree);

			            	// HEX text is turned into a value by TalleVex.ParseHexValue, not
			            	// by int.Parse, so the accepted hex spelling and its range are
			            	// whatever that helper allows.
			            	retval.value = TalleVex.ParseHexValue((HEX28 != null ? HEX28.Text : null));
			            	DebugInfo("HEX " + (HEX28 != null ? HEX28.Text : null));

			            }
			            break;
			        case 3 :
			            // ServiceParameterDisplayAntlr.g:144:5: 'CURRENT' LPAREN INT RPAREN
			            {
			            	root_0 = (object)adaptor.Nil();

			            	// Matches the CURRENT keyword. Only a literal INT may appear inside
			            	// its parentheses, not an expression, so CURRENT(1+1) fails at the ADD
			            	// token.
			            	string_literal29=(IToken)Match(input,33,FOLLOW_33_in_numericAtom663); 
			            		string_literal29_tree = (object)adaptor.Create(string_literal29);
			            		adaptor.AddChild(root_0, string_literal29_tree);

			            	LPAREN30=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom665); 
			            		LPAREN30_tree = (object)adaptor.Create(LPAREN30);
			            		adaptor.AddChild(root_0, LPAREN30_tree);

			            	INT31=(IToken)Match(input,INT,FOLLOW_INT_in_numericAtom669); 
			            		INT31_tree = (object)adaptor.Create(INT31);
			            		adaptor.AddChild(root_0, INT31_tree);

			            	RPAREN32=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom671); 
			            		RPAREN32_tree = (object)adaptor.Create(RPAREN32);
			            		adaptor.AddChild(root_0, RPAREN32_tree);

			            	// The parsed integer is passed to the evaluator at parse time, so the
			            	// result reflects the evaluator's state at the moment this token is
			            	// read.
			            	retval.value = evaluator.GetCurrentValue((INT31 != null ? int.Parse(INT31.Text) : default(int)));
			            	DebugInfo("CURRENT " + (INT31 != null ? INT31.Text : null));

			            }
			            break;
			        case 4 :
			            // ServiceParameterDisplayAntlr.g:148:5: 'ABS' LPAREN numeric RPAREN
			            {
			            	root_0 = (object)adaptor.Nil();

			            	// Unlike CURRENT, ABS takes a full expression: its argument re-enters
			            	// numeric, so ABS(2 - 5) passes -3.
			            	string_literal33=(IToken)Match(input,34,FOLLOW_34_in_numericAtom678); 
			            		string_literal33_tree = (object)adaptor.Create(string_literal33);
			            		adaptor.AddChild(root_0, string_literal33_tree);

			            	LPAREN34=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom680); 
			            		LPAREN34_tree = (object)adaptor.Create(LPAREN34);
			            		adaptor.AddChild(root_0, LPAREN34_tree);

			            	PushFollow(FOLLOW_numeric_in_numericAtom684);
			            	numeric35 = numeric();
			            	state._fsp--;

			            	adaptor.AddChild(root_0, numeric35.Tree);
			            	RPAREN36=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom686); 
			            		RPAREN36_tree = (object)adaptor.Create(RPAREN36);
			            		adaptor.AddChild(root_0, RPAREN36_tree);

			            	// The absolute value comes from the evaluator's GetAbsResult, not from
			            	// Math.Abs, so its result is whatever that method returns.
			            	retval.value = evaluator.GetAbsResult((numeric35 != null ? numeric35.value : default(int)));
			            	DebugInfo("ABS " + (INT31 != null ? INT31.Text : null));

			            }
			            break;
			        case 5 :
			            // ServiceParameterDisplayAntlr.g:151:5: driveCode
			            {
			            	root_0 = (object)adaptor.Nil();

			            	// The DRIVE_CODE keyword is delegated to driveCode, and its code field
			            	// becomes this atom's value.
			            	PushFollow(FOLLOW_driveCode_in_numericAtom697);
			            	driveCode38 = driveCode();
			            	state._fsp--;

			            	adaptor.AddChild(root_0, driveCode38.Tree);
			            	retval.value = (driveCode38 != null ? driveCode38.code : default(int));

			            }
			            break;
			        case 6 :
			            // ServiceParameterDisplayAntlr.g:152:7: LPAREN numeric RPAREN
			            {
			            	root_0 = (object)adaptor.Nil();

			            	// The parentheses are matched but, unlike the other forms, not added
			            	// to the tree; only the inner expression's subtree is kept. Grouping
			            	// restarts at numeric, so (1 + 2) * 3 gives 9.
			            	LPAREN37=(IToken)Match(input,LPAREN,FOLLOW_LPAREN_in_numericAtom706); 
			            	PushFollow(FOLLOW_numeric_in_numericAtom711);
			            	numeric41 = numeric();
			            	state._fsp--;

			            	adaptor.AddChild(root_0, numeric41.Tree);
			            	RPAREN39=(IToken)Match(input,RPAREN,FOLLOW_RPAREN_in_numericAtom713); 
			            	// The inner value passes through unchanged; the grouping only affects
			            	// how it binds.
			            	retval.value = (numeric41 != null ? numeric41.value : default(int));
			            	DebugInfo("Bracketed expr " + (numeric41 != null ? numeric41.value : default(int)).ToString());

			            }
			            break;
			        case 7 :
			            // ServiceParameterDisplayAntlr.g:154:5: STRING
			            {
			            	root_0 = (object)adaptor.Nil();

			            	// A STRING is accepted and added to the tree, but no value is
			            	// assigned, so it contributes 0: 5 + "x" evaluates to 5.
			            	STRING40=(IToken)Match(input,STRING,FOLLOW_STRING_in_numericAtom725); 
			            		STRING40_tree = (object)adaptor.Create(STRING40);
			            		adaptor.AddChild(root_0, STRING40_tree);

			            	DebugInfo("UNKNOWN VAL " + (STRING40 != null ? STRING40.Text : null));
			            	DebugInfo("numeric atom" + retval.value.ToString());

			            }
			            break;

			    }
			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "numericAtom"
	    public class driveCode_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// Value taken from the evaluator's DriveCode when the keyword is matched.
	    	/// </summary>
	    	public int code;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "driveCode"
		// ServiceParameterDisplayAntlr.g:163:1: driveCode returns [int code] : 'DRIVE_CODE' ;
		public ServiceParameterDisplayAntlrParser.driveCode_return driveCode()
		{   
			// Matches the single DRIVE_CODE keyword (token 35) and reads the code from the
			// evaluator; a missing evaluator throws here rather than yielding 0.
			ServiceParameterDisplayAntlrParser.driveCode_return retval = new ServiceParameterDisplayAntlrParser.driveCode_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken string_literal42 = null;

			object string_literal42_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:164:3: ( 'DRIVE_CODE' )
			    // ServiceParameterDisplayAntlr.g:164:5: 'DRIVE_CODE'
			    {
			    	root_0 = (object)adaptor.Nil();

			    	string_literal42=(IToken)Match(input,35,FOLLOW_35_in_driveCode748); 
			    		string_literal42_tree = (object)adaptor.Create(string_literal42);
			    		adaptor.AddChild(root_0, string_literal42_tree);

			    	// The value is read from the evaluator at parse time, not stored in the tree,
			    	// so reparsing the same tokens can give a different code.
			    	retval.code = evaluator.DriveCode;
			    	DebugInfo("DRIVE_CODE " + retval.code.ToString());

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "driveCode"
	    public class isKw_return : ParserRuleReturnScope<IToken>
	    {
	    	/// <summary>
	    	/// The evaluator's IsKw answer; false if the keyword fails to match.
	    	/// </summary>
	    	public bool b;
	    	private object tree;
		    public object Tree
		    {
		        get { return tree; }
		        set { tree = value; }
		    }
	    }

		// $ANTLR start "isKw"
		// ServiceParameterDisplayAntlr.g:167:1: isKw returns [bool b] : 'IS_KW' ;
		public ServiceParameterDisplayAntlrParser.isKw_return isKw()
		{   
			// Matches the single IS_KW keyword (token 36) and returns a bool rather than an int,
			// so its result cannot take part in the numeric operators.
			ServiceParameterDisplayAntlrParser.isKw_return retval = new ServiceParameterDisplayAntlrParser.isKw_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			IToken string_literal43 = null;

			object string_literal43_tree=null;

			try 
			{
			    // ServiceParameterDisplayAntlr.g:168:3: ( 'IS_KW' )
			    // ServiceParameterDisplayAntlr.g:168:5: 'IS_KW'
			    {
			    	root_0 = (object)adaptor.Nil();

			    	string_literal43=(IToken)Match(input,36,FOLLOW_36_in_isKw769); 
			    		string_literal43_tree = (object)adaptor.Create(string_literal43);
			    		adaptor.AddChild(root_0, string_literal43_tree);

			    	// Asks the evaluator at parse time; this requires SetEvaluator to have been
			    	// called beforehand.
			    	retval.b = evaluator.IsKw();

			    }

			    retval.Stop = input.LT(-1);

			    retval.Tree = (object)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

			}

				catch (RecognitionException e)
				{
				ReportError(e);
				Recover(input,e);
				retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "isKw"


	#region DFA

	private void InitializeCyclicDFAs()
	{
	}

	#endregion

	#region Follow sets
		/// <summary>
		/// Each follow set names the token types that may come right after one call site, as named
		/// in the field: the element, then the rule that contains it. Match and Recover combine
		/// these sets to decide which tokens to skip after an error, so they must stay consistent
		/// with the rule methods above.
		/// </summary>
		public static readonly BitSet FOLLOW_numeric_in_output309 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_numeric_or_in_numeric329 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_numeric_xor_in_numeric_or351 = new BitSet(new ulong[]{0x0000000000000042UL});
		public static readonly BitSet FOLLOW_BITWISE_OR_in_numeric_or359 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_xor_in_numeric_or363 = new BitSet(new ulong[]{0x0000000000000042UL});
		public static readonly BitSet FOLLOW_numeric_and_in_numeric_xor392 = new BitSet(new ulong[]{0x0000000000000102UL});
		public static readonly BitSet FOLLOW_XOR_in_numeric_xor398 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_and_in_numeric_xor402 = new BitSet(new ulong[]{0x0000000000000102UL});
		public static readonly BitSet FOLLOW_numeric_shift_in_numeric_and429 = new BitSet(new ulong[]{0x0000000000000082UL});
		public static readonly BitSet FOLLOW_BITWISE_AND_in_numeric_and436 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_shift_in_numeric_and440 = new BitSet(new ulong[]{0x0000000000000082UL});
		public static readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift465 = new BitSet(new ulong[]{0x0000000000600002UL});
		public static readonly BitSet FOLLOW_SHIFT_LEFT_in_numeric_shift471 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift475 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_SHIFT_RIGHT_in_numeric_shift487 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_add_sub_in_numeric_shift491 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub521 = new BitSet(new ulong[]{0x0000000000030002UL});
		public static readonly BitSet FOLLOW_ADD_in_numeric_add_sub527 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub531 = new BitSet(new ulong[]{0x0000000000030002UL});
		public static readonly BitSet FOLLOW_SUBTRACT_in_numeric_add_sub540 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_mult_div_in_numeric_add_sub544 = new BitSet(new ulong[]{0x0000000000030002UL});
		public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div574 = new BitSet(new ulong[]{0x00000000001C0002UL});
		public static readonly BitSet FOLLOW_MULTIPLY_in_numeric_mult_div580 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div584 = new BitSet(new ulong[]{0x00000000001C0002UL});
		public static readonly BitSet FOLLOW_DIVIDE_in_numeric_mult_div593 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div597 = new BitSet(new ulong[]{0x00000000001C0002UL});
		public static readonly BitSet FOLLOW_MODULUS_in_numeric_mult_div606 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numericAtom_in_numeric_mult_div610 = new BitSet(new ulong[]{0x00000000001C0002UL});
		public static readonly BitSet FOLLOW_INT_in_numericAtom646 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_HEX_in_numericAtom656 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_33_in_numericAtom663 = new BitSet(new ulong[]{0x0000000000800000UL});
		public static readonly BitSet FOLLOW_LPAREN_in_numericAtom665 = new BitSet(new ulong[]{0x0000000004000000UL});
		public static readonly BitSet FOLLOW_INT_in_numericAtom669 = new BitSet(new ulong[]{0x0000000001000000UL});
		public static readonly BitSet FOLLOW_RPAREN_in_numericAtom671 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_34_in_numericAtom678 = new BitSet(new ulong[]{0x0000000000800000UL});
		public static readonly BitSet FOLLOW_LPAREN_in_numericAtom680 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_in_numericAtom684 = new BitSet(new ulong[]{0x0000000001000000UL});
		public static readonly BitSet FOLLOW_RPAREN_in_numericAtom686 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_driveCode_in_numericAtom697 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_LPAREN_in_numericAtom706 = new BitSet(new ulong[]{0x0000000E1C800000UL});
		public static readonly BitSet FOLLOW_numeric_in_numericAtom711 = new BitSet(new ulong[]{0x0000000001000000UL});
		public static readonly BitSet FOLLOW_RPAREN_in_numericAtom713 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_STRING_in_numericAtom725 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_35_in_driveCode748 = new BitSet(new ulong[]{0x0000000000000002UL});
		public static readonly BitSet FOLLOW_36_in_isKw769 = new BitSet(new ulong[]{0x0000000000000002UL});
	#endregion
	}
}
