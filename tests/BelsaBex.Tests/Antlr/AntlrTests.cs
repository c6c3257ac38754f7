/*
 * Runs the expression processors over fixed inputs and checks the number, string or boolean each
 * returns. Drive answers parameter lookups from a dictionary and writes assignments back into it.
 * Monitor and Format answer the monitor and display-format callbacks with constants, so every
 * expected value can be worked out by hand. The last test covers what malformed text gives.
 */
using System.Collections.Generic;
using Antlr.Runtime;
using BelsaBex.Antlr;
using BelsaBex.Antlr.Parsers;
using Xunit;

namespace BelsaBex.Tests.Antlr
{
    public class AntlrTests
    {
        /// <summary>
        /// A drive with fixed parameter values, keyed by "group.param.modifier".
        /// </summary>
        private class Drive : AntlrProcessor
        {
            /// <summary>
            /// Keys are "group.param.modifier", so CURRENT(1,2) reads "1.2.Current" (21) and
            /// MAX(1,2) reads "1.2.Max" (500); assignments add new keys such as "1.3.Default".
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object> { ["1.2.Current"] = 21, ["1.2.Max"] = 500 };
            public override string DriveDescription => "Test drive";
            public override int DriveCode => 3;
            public override int DriveSubCode => 1;
            public override int DrivePower => 15;
            public bool Kw = true;
            public override bool IsKw() => Kw;
            /// <summary>
            /// A key missing from Values throws KeyNotFoundException, and a key holding a string,
            /// as set by the string overload, fails the int cast.
            /// </summary>
            public override int ParamValue(int group, int param, string modifier) => (int)Values[$"{group}.{param}.{modifier}"];
            public override void SetParamValue(int group, int param, string modifier, int value) => Values[$"{group}.{param}.{modifier}"] = value;
            public override void SetParamValue(int group, int param, string modifier, string value) => Values[$"{group}.{param}.{modifier}"] = value;
        }

        private class Monitor : AntlrMonitorProcessor
        {
            public object Process(string text) => ProcessMonitorAntlr(text);
        }

        private class Format : IParamFormatEvaluator, IServiceParamFormatEvaluator
        {
            /// <summary>
            /// CURRENT(n) gives 40 + n, so CURRENT(1) is 41 and CURRENT(2) is 42; MAX and MIN give
            /// 1000 and -1000 whatever the index.
            /// </summary>
            public int GetCurrentValue(int subIndex) => 40 + subIndex;
            public int GetMax(int subIndex) => 1000;
            public int GetMin(int subIndex) => -1000;
            public int GetBoundary(int subIndex) => 2;
            public int GetSymbol(int subIndex) => 7;
            public string Lookup(int lookupIndex) => "entry " + lookupIndex;
            public int GetAbsResult(int val) => System.Math.Abs(val);
            public bool IsKw() => true;
            public int DriveCode => 3;
            public string DriveDescription => "Test drive";
        }

        [Fact]
        public void MonitorExpressions()
        {
            // With these values: 21 * 2 + 16 = 58; 100 - 10 = 90; 16 | (4 - 1) = 19, so the minus
            // is applied before the bitwise or; 3 % 2 is 1, and ^ 0 leaves it at 1.
            var monitor = new Monitor { InternalValue = 21, InternalMax = 100, InternalMin = 10, Symbol = 4, DriveCode = 3 };

            Assert.Equal(58, monitor.Process("CURRENT(0) * 2 + 0x10"));
            Assert.Equal(90, monitor.Process("MAX(0) - MIN(0)"));
            Assert.Equal(19, monitor.Process("(1 << 4) | SYMBOL(0) - 1"));
            Assert.Equal(1, monitor.Process("DRIVE_CODE % 2 ^ 0"));
        }

        [Fact]
        public void ParameterValuesAssignmentsAndConditions()
        {
            var drive = new Drive();

            Assert.Equal(58, drive.ProcessParamAntlr("CURRENT(1,2) * 2 + 0x10"));
            // The assignment stores (3 + 1) * 2 = 8 under "1.3.Default" and the next statement
            // reads it back, so the text's value is that of its last statement.
            Assert.Equal(8, drive.ProcessParamAntlr("DEFAULT(1,3) = (DRIVE_CODE + DRIVE_SUB_CODE) * 2; DEFAULT(1,3)"));
            Assert.Equal(8, drive.Values["1.3.Default"]);
            // A bare word on the right is stored as text through the string overload of
            // SetParamValue.
            drive.ProcessParamAntlr("UNITS(1,2) = Hz");
            Assert.Equal("Hz", drive.Values["1.2.Units"]);

            // 21 > 20 holds and IS_KW is true, so the && holds though DRIVE_CODE is 3; next, 500
            // != 500 and FALSE are both false; last, (21 - 1) / 4 = 5, which is <= 0x5.
            Assert.True(drive.ProcessConditionAntlr("CURRENT(1,2) > 20 && (DRIVE_CODE == 4 || IS_KW)"));
            Assert.False(drive.ProcessConditionAntlr("MAX(1,2) != 500 || FALSE"));
            Assert.True(drive.ProcessConditionAntlr("(CURRENT(1,2) - 1) / 4 <= 0x5"));
        }

        [Fact]
        public void ScopeItemRangeAndUnitSelection()
        {
            var drive = new Drive();

            // DRIVE_POWER gives 15 * 10 = 150 while IsKw is true; with Kw false the ELSE branch
            // gives 0x20, which is 32.
            Assert.Equal(150, drive.ProcessScopeAntlr("IF (IS_KW) DRIVE_POWER * 10 ELSE 0x20"));
            drive.Kw = false;
            Assert.Equal(32, drive.ProcessScopeAntlr("IF (IS_KW) DRIVE_POWER * 10 ELSE 0x20"));

            Assert.Equal("500:0", drive.ProcessRangeSelectionAntlr("IF (CURRENT(1,2) >= 21) MAX(1,2):0 ELSE 200:-200"));
            Assert.Equal("200:-200", drive.ProcessRangeSelectionAntlr("IF (CURRENT(1,2) < 21) MAX(1,2):0 ELSE IF (TRUE) 200:-200 ELSE 1:0"));
            // DRIVE_CODE is 3, so the ELSE unit "%" is chosen; in the next line the spaces around
            // the slash are not kept in "m/s".
            Assert.Equal("%", drive.ProcessUnitSelectionAntlr("IF (DRIVE_CODE == 2) Hz ELSE %"));
            Assert.Equal("m/s", drive.ProcessUnitSelectionAntlr("m / s"));
        }

        [Fact]
        public void ParameterDisplayFormats()
        {
            var drive = new Drive();
            var format = new Format();

            // ABS(41 - 100) = 59, and 59 & 0xFF stays 59; CURRENT(2) is 42, which goes to Lookup;
            // the bare driveDescription word returns the evaluator's text; 1000 - (-1000) = 2000,
            // and the trailing // text does not change it.
            Assert.Equal(59, drive.ProcessParamDisplayAntlr("ABS(CURRENT(1) - 100) & 0xFF", format));
            Assert.Equal("entry 42", drive.ProcessParamDisplayAntlr("LOOKUP(CURRENT(2))", format));
            Assert.Equal("Test drive", drive.ProcessParamDisplayAntlr("driveDescription", format));
            Assert.Equal(2000, drive.ProcessParamDisplayAntlr("MAX(0) - MIN(0) // range", format));
        }

        [Fact]
        public void ServiceParameterDisplayExpression()
        {
            // The lexer, token stream and parser are built directly, and the evaluator is set
            // before output() is called, so Format answers CURRENT and DRIVE_CODE.
            var parser = new ServiceParameterDisplayAntlrParser(new CommonTokenStream(
                new ServiceParameterDisplayAntlrLexer(new ANTLRStringStream("(ABS(0 - 5) + CURRENT(1)) * DRIVE_CODE >> 1"))));
            parser.SetEvaluator(new Format());

            // ABS(0 - 5) is 5 and CURRENT(1) is 41; (5 + 41) * 3 = 138, and shifting right by one
            // gives 69.
            Assert.Equal(69, parser.output().o);
        }

        [Fact]
        public void MalformedExpressionsTakeTheProcessorsErrorPath()
        {
            var drive = new Drive();

            // The param and scope processors return 0 for text they cannot parse (an unclosed
            // bracket, an IF without ELSE), while the condition processor lets a
            // RecognitionException, or a subclass of it, escape.
            Assert.Equal(0, drive.ProcessParamAntlr("CURRENT(1,2) * (2 +"));
            Assert.Equal(0, drive.ProcessScopeAntlr("IF (IS_KW) 5"));
            Assert.ThrowsAny<RecognitionException>(() => drive.ProcessConditionAntlr("CURRENT(1,2) >"));
        }
    }
}
