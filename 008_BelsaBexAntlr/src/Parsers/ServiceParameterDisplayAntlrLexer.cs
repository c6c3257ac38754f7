#pragma warning disable 168, 219
#pragma warning disable 162


using System;
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

namespace BelsaBex.Antlr.Parsers {

/// <summary>
/// Every rule method ends by setting state.type and state.channel; the base lexer reads them after
/// the rule returns to build the token from the consumed text.
/// </summary>
public class ServiceParameterDisplayAntlrLexer : Lexer {
    /// <summary>
    /// Token type codes. Each rule writes its own code into state.type, so this number is the
    /// token's identity, and anything that compares token types must use the same values. T__33 to
    /// T__36 are the keywords CURRENT, ABS, DRIVE_CODE and IS_KW, matched by mT__33 to mT__36.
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
    public const int T__33 = 33;
    public const int T__34 = 34;
    public const int T__35 = 35;
    public const int T__36 = 36;
    public const int WS = 32;
    /// <summary>
    /// Equals the value input.LA returns past the last character. None of the character ranges
    /// tested below include it, so every loop stops at end of input.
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
    /// Creates only the DFA predictor and attaches no input stream, so input must be supplied
    /// before any token is requested.
    /// </summary>
    public ServiceParameterDisplayAntlrLexer() 
    {
        InitializeCyclicDFAs();
    }

    /// <summary>
    /// Chains to the two-argument constructor, passing null for the shared state.
    /// </summary>
    public ServiceParameterDisplayAntlrLexer(ICharStream input)
        : this(input, null) {
    }

    /// <summary>
    /// After the base constructor stores the input and state, InitializeCyclicDFAs creates dfa12,
    /// which mTokens uses on every call.
    /// </summary>
    public ServiceParameterDisplayAntlrLexer(ICharStream input, RecognizerSharedState state)
        : base(input, state) {
        InitializeCyclicDFAs(); 
    }

    public override string GrammarFileName { get { return "D:\\Project\\OTS\\Version Control\\IxviVel Studio - HS\\TalleVex\\ServiceParameterDisplayAntlr.g"; } }

    /// <summary>
    /// Pattern shared by the fixed-text rules: Match consumes the exact text or reports a mismatch,
    /// and only after a successful match are the token type and channel 0 recorded.
    /// </summary>
    public void mLOGICAL_OR() {
        int _type = LOGICAL_OR;
        int _channel = 0;
        Match("||");
        state.type = _type;
        state.channel = _channel;
    }

    public void mLOGICAL_AND() {
        int _type = LOGICAL_AND;
        int _channel = 0;
        Match("&&");
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Consumes a single '|' without looking further ahead. Whether '||' becomes LOGICAL_OR or two
    /// BITWISE_OR tokens is decided earlier by dfa12 in mTokens.
    /// </summary>
    public void mBITWISE_OR() {
        int _type = BITWISE_OR;
        int _channel = 0;
        Match('|');
        state.type = _type;
        state.channel = _channel;
    }

    public void mBITWISE_AND() {
        int _type = BITWISE_AND;
        int _channel = 0;
        Match('&');
        state.type = _type;
        state.channel = _channel;
    }

    public void mXOR() {
        int _type = XOR;
        int _channel = 0;
        Match('^');
        state.type = _type;
        state.channel = _channel;
    }

    public void mEQ() {
        int _type = EQ;
        int _channel = 0;
        Match("==");
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// No rule in this lexer accepts a lone '!', so it is only valid as the start of '!='.
    /// </summary>
    public void mNEQ() {
        int _type = NEQ;
        int _channel = 0;
        Match("!=");
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Consumes one '&gt;' only. Separating it from '&gt;=' and '&gt;&gt;' is left to the
    /// prediction in mTokens, and the same holds for mLT with '&lt;=' and '&lt;&lt;'.
    /// </summary>
    public void mGT() {
        int _type = GT;
        int _channel = 0;
        Match('>');
        state.type = _type;
        state.channel = _channel;
    }

    public void mLT() {
        int _type = LT;
        int _channel = 0;
        Match('<');
        state.type = _type;
        state.channel = _channel;
    }

    public void mGTE() {
        int _type = GTE;
        int _channel = 0;
        Match(">=");
        state.type = _type;
        state.channel = _channel;
    }

    public void mLTE() {
        int _type = LTE;
        int _channel = 0;
        Match("<=");
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Single '=', distinct from the two-character EQ rule; the choice between them is made before
    /// this method runs.
    /// </summary>
    public void mASSIGN() {
        int _type = ASSIGN;
        int _channel = 0;
        Match('=');
        state.type = _type;
        state.channel = _channel;
    }

    public void mADD() {
        int _type = ADD;
        int _channel = 0;
        Match('+');
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// '-' is also the optional first character of mINT, so whether '-5' lexes as SUBTRACT followed
    /// by INT or as one INT depends on dfa12, not on this method.
    /// </summary>
    public void mSUBTRACT() {
        int _type = SUBTRACT;
        int _channel = 0;
        Match('-');
        state.type = _type;
        state.channel = _channel;
    }

    public void mMULTIPLY() {
        int _type = MULTIPLY;
        int _channel = 0;
        Match('*');
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// '/' also starts both comment forms in mCOMMENT; this method consumes only the one character.
    /// </summary>
    public void mDIVIDE() {
        int _type = DIVIDE;
        int _channel = 0;
        Match('/');
        state.type = _type;
        state.channel = _channel;
    }

    public void mMODULUS() {
        int _type = MODULUS;
        int _channel = 0;
        Match('%');
        state.type = _type;
        state.channel = _channel;
    }

    public void mSHIFT_LEFT() {
        int _type = SHIFT_LEFT;
        int _channel = 0;
        Match("<<");
        state.type = _type;
        state.channel = _channel;
    }

    public void mSHIFT_RIGHT() {
        int _type = SHIFT_RIGHT;
        int _channel = 0;
        Match(">>");
        state.type = _type;
        state.channel = _channel;
    }

    public void mLPAREN() {
        int _type = LPAREN;
        int _channel = 0;
        Match('(');
        state.type = _type;
        state.channel = _channel;
    }

    public void mRPAREN() {
        int _type = RPAREN;
        int _channel = 0;
        Match(')');
        state.type = _type;
        state.channel = _channel;
    }

    public void mSEMI() {
        int _type = SEMI;
        int _channel = 0;
        Match(';');
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Keyword CURRENT. Its letters are also accepted by mSTRING, so which of the two rules a word
    /// goes to is settled by dfa12, not here.
    /// </summary>
    public void mT__33() {
        int _type = T__33;
        int _channel = 0;
        Match("CURRENT");
        state.type = _type;
        state.channel = _channel;
    }

    public void mT__34() {
        int _type = T__34;
        int _channel = 0;
        Match("ABS");
        state.type = _type;
        state.channel = _channel;
    }

    public void mT__35() {
        int _type = T__35;
        int _channel = 0;
        Match("DRIVE_CODE");
        state.type = _type;
        state.channel = _channel;
    }

    public void mT__36() {
        int _type = T__36;
        int _channel = 0;
        Match("IS_KW");
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Optional leading '-' followed by one or more decimal digits. The token keeps only the text,
    /// and the magnitude is never checked, so a digit run too large for any integer type still
    /// lexes as INT.
    /// </summary>
    public void mINT() {
        int _type = INT;
        int _channel = 0;

        // alt1 is 1 when the minus sign is present and is matched; otherwise it stays 2 and
        // matching starts at the first digit.
        int alt1 = 2;
        if (input.LA(1) == '-')
        {
            alt1 = 1;
        }
        if (alt1 == 1)
        {
            Match('-');
        }

        // cnt2 counts the digits so the rule can require at least one. For '-42;' the '-' is
        // matched, '4' and '2' are consumed, then ';' ends the loop with cnt2 = 2. A bare '-'
        // reaches the else branch with cnt2 = 0 and throws EarlyExitException for decision 2.
        int cnt2 = 0;
        while (true)
        {
            int alt2 = 2;
            int LA2_0 = input.LA(1);
            if (LA2_0 >= '0' && LA2_0 <= '9')
            {
                alt2 = 1;
            }

            if (alt2 == 1)
            {
                MatchRange('0', '9');
            }
            else
            {
                if (cnt2 >= 1) break;
                throw new EarlyExitException(2, input);
            }
            cnt2++;
        }

        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Lowercase '0x' followed by one or more of 0-9 and A-F. Lowercase a-f are not in the set, so
    /// '0x1f' ends the token after '1' and leaves 'f' for the next token.
    /// </summary>
    public void mHEX() {
        int _type = HEX;
        int _channel = 0;
        Match("0x");

        int cnt3 = 0;
        while (true)
        {
            int alt3 = 2;
            int LA3_0 = input.LA(1);
            if ((LA3_0 >= '0' && LA3_0 <= '9') || (LA3_0 >= 'A' && LA3_0 <= 'F'))
            {
                alt3 = 1;
            }

            if (alt3 == 1)
            {
                // The same set is tested again before Consume. If that test fails, Recover is
                // called and the MismatchedSetException is rethrown to the caller.
                if ((input.LA(1) >= '0' && input.LA(1) <= '9') || (input.LA(1) >= 'A' && input.LA(1) <= 'F'))
                {
                    input.Consume();
                }
                else
                {
                    MismatchedSetException mse = new MismatchedSetException(null, input);
                    Recover(mse);
                    throw mse;
                }
            }
            else
            {
                // When no hex digit follows '0x', cnt3 is still 0 and EarlyExitException is thrown
                // for decision 3.
                if (cnt3 >= 1) break;
                throw new EarlyExitException(3, input);
            }
            cnt3++;
        }

        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Accepts exactly three spellings: true, True and TRUE.
    /// </summary>
    public void mTRUE() {
        int _type = TRUE;
        int _channel = 0;

        // A lowercase 't' alone selects alt 1. After 'T', the second character picks 'r' (alt 2)
        // or 'R' (alt 3); for 'TRUE', LA(1) is 'T' and LA(2) is 'R', giving alt4 = 3. Any other
        // start throws NoViableAltException. A mixed form such as 'TrUE' passes lookahead as alt 2
        // and then fails inside Match("True") at 'U'.
        int alt4 = 3;
        int LA4_0 = input.LA(1);
        if (LA4_0 == 't')
        {
            alt4 = 1;
        }
        else if (LA4_0 == 'T')
        {
            int LA4_2 = input.LA(2);
            if (LA4_2 == 'r')
            {
                alt4 = 2;
            }
            else if (LA4_2 == 'R')
            {
                alt4 = 3;
            }
            else
            {
                throw new NoViableAltException("", 4, 2, input);
            }
        }
        else
        {
            throw new NoViableAltException("", 4, 0, input);
        }

        switch (alt4)
        {
            case 1 :
                Match("true");
                break;
            case 2 :
                Match("True");
                break;
            case 3 :
                Match("TRUE");
                break;
        }

        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Mirrors mTRUE for false, False and FALSE. After 'F', the second character, 'a' or 'A',
    /// decides between the capitalised and all-uppercase forms.
    /// </summary>
    public void mFALSE() {
        int _type = FALSE;
        int _channel = 0;

        int alt5 = 3;
        int LA5_0 = input.LA(1);
        if (LA5_0 == 'f')
        {
            alt5 = 1;
        }
        else if (LA5_0 == 'F')
        {
            int LA5_2 = input.LA(2);
            if (LA5_2 == 'a')
            {
                alt5 = 2;
            }
            else if (LA5_2 == 'A')
            {
                alt5 = 3;
            }
            else
            {
                throw new NoViableAltException("", 5, 2, input);
            }
        }
        else
        {
            throw new NoViableAltException("", 5, 0, input);
        }

        switch (alt5)
        {
            case 1 :
                Match("false");
                break;
            case 2 :
                Match("False");
                break;
            case 3 :
                Match("FALSE");
                break;
        }

        state.type = _type;
        state.channel = _channel;
    }

    public void mCOMMENT() {
        int _type = COMMENT;
        int _channel = 0;

        // The second character picks the form: '/' gives alt9 = 1 and '*' gives alt9 = 2. Anything
        // else after '/' throws NoViableAltException, and any first character other than '/' does
        // too.
        int alt9 = 2;
        if (input.LA(1) == '/')
        {
            int LA9_1 = input.LA(2);
            if (LA9_1 == '/')
            {
                alt9 = 1;
            }
            else if (LA9_1 == '*')
            {
                alt9 = 2;
            }
            else
            {
                throw new NoViableAltException("", 9, 1, input);
            }
        }
        else
        {
            throw new NoViableAltException("", 9, 0, input);
        }

        switch (alt9)
        {
            case 1 :
                {
                    Match("//");

                    // Consumes every character except '\n' and '\r'. The loop ends at the first
                    // line-break character or at end of input, because -1 lies outside all three
                    // ranges.
                    while (true)
                    {
                        int alt6 = 2;
                        int LA6_0 = input.LA(1);
                        if ((LA6_0 >= '\u0000' && LA6_0 <= '\t') || (LA6_0 >= '\u000B' && LA6_0 <= '\f') || (LA6_0 >= '\u000E' && LA6_0 <= '\uFFFF'))
                        {
                            alt6 = 1;
                        }
                        if (alt6 != 1) break;

                        if ((input.LA(1) >= '\u0000' && input.LA(1) <= '\t') || (input.LA(1) >= '\u000B' && input.LA(1) <= '\f') || (input.LA(1) >= '\u000E' && input.LA(1) <= '\uFFFF'))
                        {
                            input.Consume();
                        }
                        else
                        {
                            MismatchedSetException mse = new MismatchedSetException(null, input);
                            Recover(mse);
                            throw mse;
                        }
                    }

                    // An optional '\r' followed by a required '\n' closes the comment, so LF and
                    // CRLF endings both become part of the token text. A line comment at the very
                    // end of input, with no newline, fails at Match('\n').
                    int alt7 = 2;
                    if (input.LA(1) == '\r')
                    {
                        alt7 = 1;
                    }
                    if (alt7 == 1)
                    {
                        Match('\r');
                    }
                    Match('\n');
                    // Channel 99 instead of 0 keeps comment tokens off the default channel while
                    // still emitting them.
                    _channel = 99;
                }
                break;
            case 2 :
                {
                    Match("/*");

                    while (true)
                    {
                        int alt8 = 2;
                        int LA8_0 = input.LA(1);
                        if (LA8_0 == '*')
                        {
                            int LA8_1 = input.LA(2);
                            if (LA8_1 == '/')
                            {
                                alt8 = 2;
                            }
                            else if ((LA8_1 >= '\u0000' && LA8_1 <= '.') || (LA8_1 >= '0' && LA8_1 <= '\uFFFF'))
                            {
                                alt8 = 1;
                            }
                        }
                        else if ((LA8_0 >= '\u0000' && LA8_0 <= ')') || (LA8_0 >= '+' && LA8_0 <= '\uFFFF'))
                        {
                            alt8 = 1;
                        }
                        if (alt8 != 1) break;

                        MatchAny();
                    }

                    Match("*/");
                    _channel = 99;
                }
                break;
        }

        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// One or more of '.', digits and ASCII letters, with no quotes involved; for example,
    /// 'Motor.Speed2' is a single STRING. Underscore is outside the set, which is why DRIVE_CODE
    /// and IS_KW can only be matched as keywords.
    /// </summary>
    public void mSTRING() {
        int _type = STRING;
        int _channel = 0;

        int cnt10 = 0;
        while (true)
        {
            int alt10 = 2;
            int LA10_0 = input.LA(1);
            if (LA10_0 == '.' || (LA10_0 >= '0' && LA10_0 <= '9') || (LA10_0 >= 'A' && LA10_0 <= 'Z') || (LA10_0 >= 'a' && LA10_0 <= 'z'))
            {
                alt10 = 1;
            }

            if (alt10 == 1)
            {
                if (input.LA(1) == '.' || (input.LA(1) >= '0' && input.LA(1) <= '9') || (input.LA(1) >= 'A' && input.LA(1) <= 'Z') || (input.LA(1) >= 'a' && input.LA(1) <= 'z'))
                {
                    input.Consume();
                }
                else
                {
                    MismatchedSetException mse = new MismatchedSetException(null, input);
                    Recover(mse);
                    throw mse;
                }
            }
            else
            {
                // Zero accepted characters throw EarlyExitException for decision 10.
                if (cnt10 >= 1) break;
                throw new EarlyExitException(10, input);
            }
            cnt10++;
        }

        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Tab, line feed, carriage return and space; the '\t' to '\n' range covers both tab and line
    /// feed.
    /// </summary>
    public void mWS() {
        int _type = WS;
        int _channel = 0;

        int cnt11 = 0;
        while (true)
        {
            int alt11 = 2;
            int LA11_0 = input.LA(1);
            if ((LA11_0 >= '\t' && LA11_0 <= '\n') || LA11_0 == '\r' || LA11_0 == ' ')
            {
                alt11 = 1;
            }

            if (alt11 == 1)
            {
                if ((input.LA(1) >= '\t' && input.LA(1) <= '\n') || input.LA(1) == '\r' || input.LA(1) == ' ')
                {
                    input.Consume();
                }
                else
                {
                    MismatchedSetException mse = new MismatchedSetException(null, input);
                    Recover(mse);
                    throw mse;
                }
            }
            else
            {
                if (cnt11 >= 1) break;
                throw new EarlyExitException(11, input);
            }
            cnt11++;
        }

        // Skip makes the base lexer discard the token, so whitespace never reaches a consumer even
        // though its type and channel are still written below.
        Skip();
        state.type = _type;
        state.channel = _channel;
    }

    /// <summary>
    /// Called by the base lexer once per token. dfa12.Predict inspects lookahead and returns an
    /// alternative from 1 to 33, numbered in the order listed in DFA12.Description, and the switch
    /// maps each number to its rule method. The numbers are positional, so reordering rules means
    /// changing the tables, this switch and Description together.
    /// </summary>
    override public void mTokens() {

        int alt12 = dfa12.Predict(input);
        switch (alt12) {
        	case 1 :
        	    {
        	    	mLOGICAL_OR(); 
        	    
        	    }
        	    break;
        	case 2 :
        	    {
        	    	mLOGICAL_AND(); 
        	    
        	    }
        	    break;
        	case 3 :
        	    {
        	    	mBITWISE_OR(); 
        	    
        	    }
        	    break;
        	case 4 :
        	    {
        	    	mBITWISE_AND(); 
        	    
        	    }
        	    break;
        	case 5 :
        	    {
        	    	mXOR(); 
        	    
        	    }
        	    break;
        	case 6 :
        	    {
        	    	mEQ(); 
        	    
        	    }
        	    break;
        	case 7 :
        	    {
        	    	mNEQ(); 
        	    
        	    }
        	    break;
        	case 8 :
        	    {
        	    	mGT(); 
        	    
        	    }
        	    break;
        	case 9 :
        	    {
        	    	mLT(); 
        	    
        	    }
        	    break;
        	case 10 :
        	    {
        	    	mGTE(); 
        	    
        	    }
        	    break;
        	case 11 :
        	    {
        	    	mLTE(); 
        	    
        	    }
        	    break;
        	case 12 :
        	    {
        	    	mASSIGN(); 
        	    
        	    }
        	    break;
        	case 13 :
        	    {
        	    	mADD(); 
        	    
        	    }
        	    break;
        	case 14 :
        	    {
        	    	mSUBTRACT(); 
        	    
        	    }
        	    break;
        	case 15 :
        	    {
        	    	mMULTIPLY(); 
        	    
        	    }
        	    break;
        	case 16 :
        	    {
        	    	mDIVIDE(); 
        	    
        	    }
        	    break;
        	case 17 :
        	    {
        	    	mMODULUS(); 
        	    
        	    }
        	    break;
        	case 18 :
        	    {
        	    	mSHIFT_LEFT(); 
        	    
        	    }
        	    break;
        	case 19 :
        	    {
        	    	mSHIFT_RIGHT(); 
        	    
        	    }
        	    break;
        	case 20 :
        	    {
        	    	mLPAREN(); 
        	    
        	    }
        	    break;
        	case 21 :
        	    {
        	    	mRPAREN(); 
        	    
        	    }
        	    break;
        	case 22 :
        	    {
        	    	mSEMI(); 
        	    
        	    }
        	    break;
        	case 23 :
        	    {
        	    	// Alternatives 23 to 26 are the keyword rules. Their alternative numbers
        	    	// differ from their token types, 33 to 36.
        	    	mT__33(); 
        	    
        	    }
        	    break;
        	case 24 :
        	    {
        	    	mT__34(); 
        	    
        	    }
        	    break;
        	case 25 :
        	    {
        	    	mT__35(); 
        	    
        	    }
        	    break;
        	case 26 :
        	    {
        	    	mT__36(); 
        	    
        	    }
        	    break;
        	// Alternative 27 runs the signed decimal rule; 28 runs the hexadecimal rule, which
        	// also begins with a digit.
        	case 27 :
        	    {
        	    	mINT(); 
        	    
        	    }
        	    break;
        	case 28 :
        	    {
        	    	mHEX(); 
        	    
        	    }
        	    break;
        	case 29 :
        	    {
        	    	mTRUE(); 
        	    
        	    }
        	    break;
        	case 30 :
        	    {
        	    	mFALSE(); 
        	    
        	    }
        	    break;
        	// Alternative 31 runs the comment rule, which shares its first character with DIVIDE
        	// at alternative 16.
        	case 31 :
        	    {
        	    	mCOMMENT(); 
        	    
        	    }
        	    break;
        	case 32 :
        	    {
        	    	mSTRING(); 
        	    
        	    }
        	    break;
        	case 33 :
        	    {
        	    	mWS(); 
        	    
        	    }
        	    break;
        
        }

    }


    /// <summary>
    /// Per-instance predictor used by mTokens; it stays null until InitializeCyclicDFAs runs.
    /// </summary>
    protected DFA12 dfa12;

	/// <summary>
	/// Called from the constructors. Creates a DFA bound to this lexer, so prediction reads this
	/// lexer's input.
	/// </summary>
	private void InitializeCyclicDFAs()
	{
    	this.dfa12 = new DFA12(this);
	}

    /// <summary>
    /// Encoded tables for dfa12. DFA.UnpackEncodedString expands each string into a per-state
    /// array: end-of-token, end-of-file, minimum and maximum input characters, accepted
    /// alternative, and special states. Their contents depend on the alternative order in mTokens.
    /// </summary>
    const string DFA12_eotS =
        "\x1\xFFFF\x1\x1D\x1\x1F\x1\xFFFF\x1\x21\x1\xFFFF\x1\x24\x1\x27\x1\xFFFF" +
        "\x1\x28\x1\xFFFF\x1\x2B\x4\xFFFF\x4\x1A\x2\x29\x4\x1A\x12\xFFFF\xC\x1A" +
        "\x1\x43\x1\x1A\x1\xFFFF\x1\x45\x7\x1A\x1\xFFFF\x1\x1A\x1\xFFFF\x3\x4E" +
        "\x5\x1A\x1\xFFFF\x3\x54\x1\x1A\x2\xFFFF\x1\x56\x1\xFFFF";
    const string DFA12_eofS =
        "\x57\uffff";
    const string DFA12_minS =
        "\x1\x9\x1\x7C\x1\x26\x1\xFFFF\x1\x3D\x1\xFFFF\x1\x3D\x1\x3C\x1\xFFFF" +
        "\x1\x30\x1\xFFFF\x1\x2A\x4\xFFFF\x1\x55\x1\x42\x1\x52\x1\x53\x2\x2E\x1" +
        "\x72\x1\x52\x1\x61\x1\x41\x12\xFFFF\x1\x52\x1\x53\x1\x49\x1\x5F\x1\x30" +
        "\x2\x75\x1\x55\x2\x6C\x1\x4C\x1\x52\x1\x2E\x1\x56\x1\xFFFF\x1\x2E\x2" +
        "\x65\x1\x45\x2\x73\x1\x53\x1\x45\x1\xFFFF\x1\x45\x1\xFFFF\x3\x2E\x2\x65" +
        "\x1\x45\x1\x4E\x1\x5F\x1\xFFFF\x3\x2E\x1\x54\x2\xFFFF\x1\x2E\x1\xFFFF";
    const string DFA12_maxS =
        "\x2\x7C\x1\x26\x1\xFFFF\x1\x3D\x1\xFFFF\x1\x3E\x1\x3D\x1\xFFFF\x1\x39" +
        "\x1\xFFFF\x1\x2F\x4\xFFFF\x1\x55\x1\x42\x1\x52\x1\x53\x2\x7A\x2\x72\x2" +
        "\x61\x12\xFFFF\x1\x52\x1\x53\x1\x49\x1\x5F\x1\x46\x2\x75\x1\x55\x2\x6C" +
        "\x1\x4C\x1\x52\x1\x7A\x1\x56\x1\xFFFF\x1\x7A\x2\x65\x1\x45\x2\x73\x1" +
        "\x53\x1\x45\x1\xFFFF\x1\x45\x1\xFFFF\x3\x7A\x2\x65\x1\x45\x1\x4E\x1\x5F" +
        "\x1\xFFFF\x3\x7A\x1\x54\x2\xFFFF\x1\x7A\x1\xFFFF";
    const string DFA12_acceptS =
        "\x3\xFFFF\x1\x5\x1\xFFFF\x1\x7\x2\xFFFF\x1\xD\x1\xFFFF\x1\xF\x1\xFFFF" +
        "\x1\x11\x1\x14\x1\x15\x1\x16\xA\xFFFF\x1\x20\x1\x21\x1\x1\x1\x3\x1\x2" +
        "\x1\x4\x1\x6\x1\xC\x1\xA\x1\x13\x1\x8\x1\xB\x1\x12\x1\x9\x1\xE\x1\x1B" +
        "\x1\x1F\x1\x10\xE\xFFFF\x1\x1A\x8\xFFFF\x1\x18\x1\xFFFF\x1\x1C\x8\xFFFF" +
        "\x1\x1D\x4\xFFFF\x1\x19\x1\x1E\x1\xFFFF\x1\x17";
    const string DFA12_specialS =
        "\x57\uffff}>";
    /// <summary>
    /// One encoded transition row per DFA state, unpacked into DFA12_transition below.
    /// </summary>
    static readonly string[] DFA12_transitionS = {
            "\x2\x1B\x2\xFFFF\x1\x1B\x12\xFFFF\x1\x1B\x1\x5\x3\xFFFF\x1\xC\x1\x2" +
            "\x1\xFFFF\x1\xD\x1\xE\x1\xA\x1\x8\x1\xFFFF\x1\x9\x1\x1A\x1\xB\x1\x14" +
            "\x9\x15\x1\xFFFF\x1\xF\x1\x7\x1\x4\x1\x6\x2\xFFFF\x1\x11\x1\x1A\x1\x10" +
            "\x1\x12\x1\x1A\x1\x19\x2\x1A\x1\x13\xA\x1A\x1\x17\x6\x1A\x3\xFFFF\x1" +
            "\x3\x2\xFFFF\x5\x1A\x1\x18\xD\x1A\x1\x16\x6\x1A\x1\xFFFF\x1\x1",
            "\x01\x1c",
            "\x01\x1e",
            "",
            "\x01\x20",
            "",
            "\x01\x22\x01\x23",
            "\x01\x26\x01\x25",
            "",
            "\x0a\x29",
            "",
            "\x1\x2A\x4\xFFFF\x1\x2A",
            "",
            "",
            "",
            "",
            "\x01\x2c",
            "\x01\x2d",
            "\x01\x2e",
            "\x01\x2f",
            "\x1\x1A\x1\xFFFF\xA\x15\x7\xFFFF\x1A\x1A\x6\xFFFF\x17\x1A\x1\x30\x2" +
            "\x1A",
            "\x1\x1A\x1\xFFFF\xA\x15\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x01\x31",
            "\x1\x33\x1F\xFFFF\x1\x32",
            "\x01\x34",
            "\x1\x36\x1F\xFFFF\x1\x35",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "",
            "\x01\x37",
            "\x01\x38",
            "\x01\x39",
            "\x01\x3a",
            "\xA\x3B\x7\xFFFF\x6\x3B",
            "\x01\x3c",
            "\x01\x3d",
            "\x01\x3e",
            "\x01\x3f",
            "\x01\x40",
            "\x01\x41",
            "\x01\x42",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x01\x44",
            "",
            "\x1\x1A\x1\xFFFF\xA\x3B\x7\xFFFF\x6\x3B\x14\x1A\x6\xFFFF\x1A\x1A",
            "\x01\x46",
            "\x01\x47",
            "\x01\x48",
            "\x01\x49",
            "\x01\x4a",
            "\x01\x4b",
            "\x01\x4c",
            "",
            "\x01\x4d",
            "",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x01\x4f",
            "\x01\x50",
            "\x01\x51",
            "\x01\x52",
            "\x01\x53",
            "",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            "\x01\x55",
            "",
            "",
            "\x1\x1A\x1\xFFFF\xA\x1A\x7\xFFFF\x1A\x1A\x6\xFFFF\x1A\x1A",
            ""
    };

    /// <summary>
    /// Unpacked once when the type is initialised and shared by every lexer instance through the
    /// DFA12 objects that reference them. Changing an element would affect all instances.
    /// </summary>
    static readonly short[] DFA12_eot = DFA.UnpackEncodedString(DFA12_eotS);
    static readonly short[] DFA12_eof = DFA.UnpackEncodedString(DFA12_eofS);
    static readonly char[] DFA12_min = DFA.UnpackEncodedStringToUnsignedChars(DFA12_minS);
    static readonly char[] DFA12_max = DFA.UnpackEncodedStringToUnsignedChars(DFA12_maxS);
    static readonly short[] DFA12_accept = DFA.UnpackEncodedString(DFA12_acceptS);
    static readonly short[] DFA12_special = DFA.UnpackEncodedString(DFA12_specialS);
    /// <summary>
    /// Static readonly fields initialise in textual order, so DFA12_transitionS must stay declared
    /// above this line or it would still be null here. The const strings above are compile-time
    /// constants and have no such ordering requirement.
    /// </summary>
    static readonly short[][] DFA12_transition = DFAExtension.UnpackEncodedStringArray(DFA12_transitionS);

    /// <summary>
    /// Attaches the shared static tables and this lexer to one predictor; the base DFA class walks
    /// the tables when Predict is called.
    /// </summary>
    protected class DFA12 : DFA
    {
        public DFA12(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Matches the 12 in the table names and the decision these tables were built for.
            this.decisionNumber = 12;
            this.eot = DFA12_eot;
            this.eof = DFA12_eof;
            this.min = DFA12_min;
            this.max = DFA12_max;
            this.accept = DFA12_accept;
            this.special = DFA12_special;
            this.transition = DFA12_transition;

        }

        /// <summary>
        /// Names the decision and lists the rules in alternative order; position n in this list is
        /// alternative n returned by Predict.
        /// </summary>
        override public string Description { get { return "1:1: Tokens : ( LOGICAL_OR | LOGICAL_AND | BITWISE_OR | BITWISE_AND | XOR | EQ | NEQ | GT | LT | GTE | LTE | ASSIGN | ADD | SUBTRACT | MULTIPLY | DIVIDE | MODULUS | SHIFT_LEFT | SHIFT_RIGHT | LPAREN | RPAREN | SEMI | T__33 | T__34 | T__35 | T__36 | INT | HEX | TRUE | FALSE | COMMENT | STRING | WS );"; } }
    }

}

}
