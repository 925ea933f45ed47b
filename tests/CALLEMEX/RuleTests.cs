/*
 * Tests the CALLEMEX Rule parser against one model that ProcessCode reads into a temp cache, which
 * Dispose deletes. The constructor registers that model under the name MODEL in an
 * ExpansionSource, so rule arguments such as MODEL.SV or MODEL.S.SV resolve against it. Expand
 * applies a rule to one sheet and keeps only the Symbol of each result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProcessCodeLexer;
using ProcessCodeReader;
using ProcessCodeTranslator.CALLEMEX;
using Xunit;

namespace Tests.CALLEMEX
{
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives every test its own cache folder, so no test
        /// reads or deletes another's files.
        /// </summary>
        private readonly string cache = Path.Combine(Path.GetTempPath(), "callemex-" + Guid.NewGuid().ToString("N"));
        private readonly SourceCode model;
        private readonly ExpansionSource source = new ExpansionSource();

        public RuleTests()
        {
            model = new ProcessCode(null, false, cache, null).GetSourceCode(ProcessCodeReaderTests.Model);
            model.Name = "Test model";
            source.Add("MODEL", model);
        }

        public void Dispose() => Directory.Delete(cache, true);

        private string[] Expand(Rule rule, string sheet = "Components") => rule.Expand(model, sheet).Select(c => c.GetProperty("Symbol")).ToArray();

        /// <summary>
        /// A one-row attribute list; its Default value, "True" or "False", decides which components
        /// the attribute rules keep.
        /// </summary>
        private static List<SumoCode> Aeration(string value) => new List<SumoCode> { new SumoCode { { "Symbol", "Aeration" }, { "Default", value } } };

        [Theory]
        [InlineData("sum(MODEL.SV)", "MODEL.SV*2", "+", "(S_A*2)+(S_B*2)+(X_C*2)+(G_D*2)")]
        [InlineData("mul(MODEL.S.SV);Integer", "MODEL.S.SV", "*", "(S_A)*(S_B)")]
        [InlineData("sum(MODEL.PAR.Default)", "MODEL.PAR.Default", "+", "(6)+(0.62)+(0.67)")]
        public void SumAndMulExpandOverTheModel(string ruleText, string expression, string op, string expanded)
        {
            // The line carries its own Rule text because EvaluateSumMulRules rewrites Rule,
            // Expression and $defer on the line itself.
            var line = new SumoCode { { "Symbol", "Total" }, { "Expression", expression }, { "Rule", ruleText } };
            var rule = new Rule(ruleText);

            var (part, foundOp) = rule.GetSumMulOperator();
            Assert.Equal(op, foundOp);
            Assert.True(rule.EvaluateSumMulRules(line, source, part, foundOp));
            Assert.Equal(expanded, line.GetProperty("Expression"));
            // After expansion only a trailing type part such as Integer is left of the Rule; a
            // rule without one ends up empty.
            Assert.Equal(ruleText.Contains("Integer") ? "Integer" : "", line.GetProperty("Rule"));
            Assert.Equal("1", line.GetProperty("$defer"));
        }

        [Fact]
        public void ArrayRules()
        {
            var rule = new Rule("[N];sum;Integer");
            Assert.True(rule.IsArray);
            Assert.Equal("[N]", rule.PeekFirstArrayRule());
            Assert.True(rule.HasSum);
            Assert.Equal("Integer", rule.GetVariableType());

            var line = new SumoCode { { "Symbol", "C" } };
            // DistributeArray moves the text after sum[N] into a $sum[N] property and leaves only
            // the array part as the line's Rule.
            new Rule("[N];sum[N];PlusOne").DistributeArray(line);
            Assert.Equal("PlusOne", line.GetProperty("$sum[N]"));
            Assert.Equal("[N]", line.GetProperty("Rule"));

            // An Array table's plain Expression column loops over the whole array; a column
            // "Expression 2" gives a start alone and sets that one element.
            Assert.Equal("N", ForLoopSurrounder.Create(new Rule("[N]"), "i", null, null).LoopExpressions.Single().To);
            Assert.Null(ForLoopSurrounder.Create(new Rule("[N]"), "i", "2", null).LoopExpressions.Single().To);

            line = new SumoCode { { "Expression", "a; b;c" }, { "Rule", "Min" } };
            // The semicolon list is folded from the right into nested two-argument min calls, and
            // the spaces around items are trimmed: "a; b;c" becomes min(a, min(b, c)).
            new Rule("Min").EvaluateMinMax(line);
            Assert.Equal("min(a, min(b, c))", line.GetProperty("Expression"));
        }

        [Fact]
        public void ExemptAndOnly()
        {
            Assert.Equal(new[] { "S_B", "G_D" }, Expand(new Rule("Exempt(S_A);Exempt(X_C)")));
            Assert.Equal(new[] { "S_A" }, Expand(new Rule("Only(S_A)")));

            var rule = new Rule("Exempt(MODEL.S.SV)");
            // The model reference becomes one Exempt part per matching symbol; the order of those
            // parts is not fixed, so they are sorted before the compare.
            rule.ExpandRuleArgs(source);
            Assert.Equal(new[] { "Exempt(S_A)", "Exempt(S_B)" }, rule.Parts.OrderBy(p => p));
            Assert.Equal(new[] { "X_C", "G_D" }, Expand(rule));
        }

        [Fact]
        public void AttributesAndNonAttributes()
        {
            // With Aeration False the expansion drops G_D, and with True it drops S_B, so the
            // attribute's value decides which components stay.
            Assert.Equal(new[] { "S_A", "S_B", "X_C" }, Expand(new Rule("", Aeration("False"), null)));
            Assert.Equal(new[] { "S_A", "X_C", "G_D" }, Expand(new Rule("", Aeration("True"), null)));
            Assert.True(new Rule("Non-Aeration;[N]", Aeration("False"), null).ValidateByAttributes());
            Assert.False(new Rule("Aeration", Aeration("False"), null).ValidateByAttributes());
        }

        [Fact]
        public void TableAndColumnFunctions()
        {
            Assert.Equal(new[] { "Y" }, Expand(new Rule("name(Unit parameters)"), "Parameters"));
            Assert.Equal(new[] { "X_C", "G_D" }, Expand(new Rule("Phase(X;G)")));
        }
    }
}
