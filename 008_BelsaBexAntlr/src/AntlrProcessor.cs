using BelsaBex.Antlr.Parsers;

using Antlr.Runtime;
using System;


namespace BelsaBex.Antlr
{
    public abstract class AntlrProcessor : IParamEvaluator, IScopeEvaluator
    {
        /// <summary>
        ///     Active drive modifier (Current)
        /// </summary>
        protected const string Current = "Current";
        /// <summary>
        ///     Factory Setting drive modifier (Default)
        /// </summary>
        protected const string Default = "Default";
        /// <summary>
        ///     Multiplier drive modifier (Multiplier)
        /// </summary>
        protected const string Multiplier = "Multiplier";
        /// <summary>
        ///     Display Divisor drive modifier
        /// </summary>
        protected const string DisplayDivisor = "DisplayDivisor";
        /// <summary>
        ///     Internal drive modifier
        /// </summary>
        protected const string Internal = "Internal";
        /// <summary>
        ///     Units drive modifier
        /// </summary>
        protected const string Units = "Units";
        /// <summary>
        ///     Minimum Value drive modifier
        /// </summary>
        protected const string Min = "Min";
        /// <summary>
        ///     Maximum Value drive modifier
        /// </summary>
        protected const string Max = "Max";

        /// <summary>
        ///     Drive description used for antlr parsing such as lookup tables.
        /// </summary>
        public abstract string DriveDescription { get; }

        /// <summary>
        ///     Drive code used for antlr parsing such as lookup tables.
        /// </summary>
        public abstract int DriveCode { get; }


        public short ProcessParamAntlr(string text)
        {
            CleanText(ref text);

            // Blank text or a plain integer is returned directly without running the parser, and
            // blank gives 0.
            if (TryGetLiteralValue(text, out int value))
            {
                // The cast keeps only the low 16 bits, so 70000 becomes 4464.
                return (short)value;
            }

            var antlrParser = new ParameterAntlrParser(new CommonTokenStream(new ParameterAntlrLexer(new ANTLRStringStream(text))));
            antlrParser.SetEvaluator(this);

            try
            {
                return (short)antlrParser.processed_value();
            }
            catch (Exception)
            {
                // Any parse or evaluation failure gives 0, which callers cannot tell apart from a
                // real zero result.
                return 0;
            }
        }

        public int ProcessScopeAntlr(string text)
        {
            CleanText(ref text);

            if (TryGetLiteralValue(text, out int value))
            {
                return value;
            }

            var antlrParser = new ScopeChannelItemAntlrParser(new CommonTokenStream(new ScopeChannelItemAntlrLexer(new ANTLRStringStream(text))));
            antlrParser.SetEvaluator(this);

            try
            {
                return antlrParser.processed_value();
            }
            catch (Exception)
            {
                // Any failure gives 0, the same result as blank input.
                return 0;
            }
        }

        /// <summary>
        /// Returns true when no parsing is needed: blank text yields 0 and integer text such as
        /// "-12" yields -12.
        /// </summary>
        private bool TryGetLiteralValue(string antlr, out int value)
        {
            CleanText(ref antlr);

            if (string.IsNullOrWhiteSpace(antlr))
            {
                value = 0;
                return true;
            }

            if (int.TryParse(antlr, out value))
            {
                return true;
            }

            return false;
        }

        public bool ProcessConditionAntlr(string text)
        {
            CleanText(ref text);

            // Blank text counts as false and never reaches the parser.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // "true" or "False" in any letter case is accepted as a literal, before grammar
            // parsing.
            if (bool.TryParse(text, out bool boolean))
            {
                return boolean;
            }

            var antlrParser = new ParameterAntlrParser(new CommonTokenStream(new ParameterAntlrLexer(new ANTLRStringStream(text))));
            antlrParser.SetEvaluator(this);
            // Unlike the value methods, parse exceptions are not caught here and reach the caller.
            return antlrParser.expr();

        }

        public string ProcessRangeSelectionAntlr(string text)
        {
            CleanText(ref text);

            var antlrParser = new ParameterRangeAntlrParser(new CommonTokenStream(new ParameterRangeAntlrLexer(new ANTLRStringStream(text))));
            antlrParser.SetEvaluator(this);
            return antlrParser.range_selection(true);
        }

        public string ProcessUnitSelectionAntlr(string text)
        {
            CleanText(ref text);

            var antlrParser = new ParameterRangeAntlrParser(new CommonTokenStream(new ParameterRangeAntlrLexer(new ANTLRStringStream(text))));
            antlrParser.SetEvaluator(this);
            return antlrParser.unit_selection(true);
        }

        public object ProcessParamDisplayAntlr(string text, IParamFormatEvaluator CurrentParameter)
        {
            CleanText(ref text);

            var antlrParser = new ParameterDisplayAntlrParser(new CommonTokenStream(new ParameterDisplayAntlrLexer(new ANTLRStringStream(text))));
            // The display parser evaluates against the given parameter, not against this
            // processor.
            antlrParser.SetEvaluator(CurrentParameter);
            return antlrParser.output().o;
        }
        private void CleanText(ref string input)
        {
            // A null input throws here, so every public method needs a non-null text.
            input = input.Trim();
        }
        /// <summary>
        ///     Parameter modifier which holds the current drive value. This is the overriden value if the switch is on.
        /// </summary>
        /// <param name="group">Group number of the parameter</param>
        /// <param name="param">Parameter number in that group</param>
        /// <param name="modifier">Parameter modifier, overriden value or default value</param>
        public abstract int ParamValue(int group, int param, string modifier);

        /// <summary>
        /// Integer overload for writing a modifier value of a parameter, called back during
        /// parsing.
        /// </summary>
        public abstract void SetParamValue(int group, int param, string modifier, int value);
        /// <summary>
        /// String overload for writing a modifier value such as a unit choice.
        /// </summary>
        public abstract void SetParamValue(int group, int param, string modifier, string value);
        public abstract bool IsKw();
        public abstract int DriveSubCode { get; }
        public abstract int DrivePower { get; }
    }
}
