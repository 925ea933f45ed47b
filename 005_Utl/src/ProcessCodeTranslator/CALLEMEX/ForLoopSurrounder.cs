/*
 * Builds the C++ for-loop wrapper placed around a translated array statement. Create reads a
 * rule's first array part into one LoopExpression, takes an optional step from a Step(...) part,
 * and records whether the rule carried a sum clause. Surround then does one of three things: it
 * emits the statement with no loop when the loop has no upper bound; it emits an initialisation
 * plus an accumulating statement when the sum flag is set; otherwise it writes the loop headers,
 * the statement and the loop tails. ZeroIndexCorrection is also used by the other surrounders and
 * by SumoCodeExtension to make one-based indices zero-based.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ProcessCodeLexer;
using ProcessCodeTranslator.Constants;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;

namespace ProcessCodeTranslator.CALLEMEX
{ 
    class ForLoopSurrounder : ICodeSurrounder
    {
        /// <summary>
        /// Set from the rule in Create and cleared by the first Surround that uses it, so only one
        /// statement per instance gets the sum treatment.
        /// </summary>
        private bool hasSum;
        private ForLoopSurrounder()
        {
            LoopExpressions = new List<LoopExpression>();
        }

        public static ForLoopSurrounder Create(Rule rule, string indexSymbol, string from, string to)
        {
            ForLoopSurrounder fls = new ForLoopSurrounder();
            string ruleStr = rule.PeekFirstArrayRule();
            fls.hasSum = rule.RemoveArraySum();

            if (string.IsNullOrEmpty(ruleStr))
            {
                return fls;
            }

            // An empty index symbol falls back to the first entry of Decoration.RunningIndexers.
            indexSymbol = string.IsNullOrEmpty(indexSymbol) ? Decoration.RunningIndexers.First() : indexSymbol;

            // Without a start the loop runs over the whole array, so the upper bound is taken from
            // the array rule; a start without an upper bound leaves the statement scalar.
            to = string.IsNullOrEmpty(from) ? ruleStr.Trim('[',']') : to;
            // Loops are one-based: with rule "[N]" and no start, the loop runs from 1 to N.
            from = string.IsNullOrEmpty(from) ? "1" : from;

            var stepFrom = fls.StepFrom(rule);
            var le = new LoopExpression(indexSymbol, from, to);
            if (!string.IsNullOrEmpty(stepFrom))
            {
                le.Step = stepFrom;
            }
            fls.LoopExpressions.Add(le);

            return fls;
        }

        public int Level { get; private set; }

        public IList<LoopExpression> LoopExpressions { get; private set; }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        public void Surround(ISortableModelCode modelCode, ref StringBuilder cppCode)
        {
            if (string.IsNullOrEmpty(LoopExpressions.First().To)) // It is scalar and we need to handle variable index removal
            {
                if (modelCode is ModelCode mc)
                {
                    // Only a ModelCode has its right-hand side index-corrected; other
                    // ISortableModelCode types are emitted unchanged.
                    var expr = ZeroIndexCorrection(mc.RightHandSide.RightHandSideString);
                    mc.RightHandSide = new RightHandSide(expr);
                }

                modelCode.ToCPPString(ref cppCode);

                return;
            }

            var cpp = "";
            var tail = "";

            foreach (var le in LoopExpressions)
            {
                // Headers and tails are collected in the same order, so with several loop
                // expressions the tails are appended in the order their loops were opened.
                cpp += le.CreateHeader();
                tail += le.CreateTail();
            }

            var id = modelCode.GetLHSIdentifiers().FirstOrDefault();

            // A pending sum replaces the loop output: the header and tail strings built above are
            // not written, only the initialisation appended by ExecuteSumRule and the accumulating
            // statement.
            var translatedSumRuleModel = ExecuteSumRule(modelCode, cppCode);

            if (translatedSumRuleModel != null)
            {
                translatedSumRuleModel.ToCPPString(ref cppCode);

                return;
            }

            // result[1: 2] = 
            // foreach F_19 in F___19_OperationSumming[ 1: 2] : result[F_19]  = F___19_OperationSumming[F_19]; done
            cppCode.Append(cpp);

            modelCode.ToCPPString(ref cppCode);

            cppCode.Append(tail);
        }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return Namespace;
        }

        public string Namespace { get; set; }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }

        /// <summary>
        /// Inserts "-1" before every ']' after the first '[' unless it directly follows a '['.
        /// Example: "x[i]+y[j]" becomes "x[i-1]+y[j-1]", "a[]" is left as it is, and a string with
        /// no '[' is returned unchanged.
        /// </summary>
        public static string ZeroIndexCorrection(string expression)
        {
            //↓Example↓
            //F___1_df_v__V_F_1[F_1 -1]/k3o__K_2
            var p = expression.IndexOf("[", System.StringComparison.Ordinal);

            if (p < 0) return expression;

            var chars = expression.ToCharArray();
            var charBlocks = new char[2 * expression.Length + 100];

            int j;
            for (j = 0; j <= p; j++) charBlocks[j] = chars[j];

            //separating []
            //F___1_df_v__V_F_1[F_1 -1]/k3o__K_2
            int i;
            for (i = p + 1, j = p + 1; i < chars.Length; i++, j++)
            {
                var notEmpty = chars[i - 1] != '[';
                if (chars[i] == ']' && notEmpty)
                {
                    charBlocks[j++] = '-';
                    charBlocks[j++] = '1';
                }
                charBlocks[j] = chars[i];
            }

            //F___1_df_v__V_F_1[F_1]/k3o__K_2
            return new string(charBlocks, 0, j);
        }

        /// <summary>
        /// Partial sum[i] update rule:
        /// is activated when there is "sum" clause in the code, ie R1 : ↓sum↓ result = values
        /// exports the cpp code for cumulative sum starting from var = 0:  var = 0 + values
        /// </summary>
        /// <param name="modelCode">The model code further to run inside the for loop</param>
        /// <param name="cppCode">The code so far</param>
        /// <returns>the modelcode (sum rule initiated) or null</returns>
        private ISortableModelCode ExecuteSumRule(ISortableModelCode modelCode, StringBuilder cppCode)
        {
            // The StringBuilder is a reference, so this initialisation lands in the caller's
            // output ahead of the returned statement.
            if (modelCode is ModelCode mc && hasSum)
            {
                hasSum = false;

                var lhs = mc.LeftHandSide;
                var initCode = new ModelCode(mc, "0");
                cppCode.Append(initCode.GetCPPString());

                var rightHand = mc.RightHandSide;
                // The new right side is the left-hand symbol plus the old right side, e.g.
                // "S+values". It is indexed by the first loop's indexer, or by "" when there is
                // none.
                return new ModelCode(lhs, lhs.TypedId.CPPSymbol + "+" + rightHand.RightHandSideString,
                    LoopExpressions.FirstOrDefault()?.Indexer ?? "",
                    modelCode.CodeLocation.Block, modelCode.CodeLocation.Section, mc.Parent);
            }

            return null;
        }

        private string StepFrom(Rule rule)
        {
            // Takes the first rule part that matches Step(...); the greedy group captures
            // everything up to the last ')' in that part.
            var matchStep
                = rule.Parts
                .Select(p => regexStep.Match(p))
                .FirstOrDefault(m => m.Success);

            if (matchStep == null) return "";

            var sgn = matchStep.Groups[2].Value;
            // A missing sign is supplied: "Step(2)" gives "+2" while "Step(-1)" stays "-1". The
            // capture holds at least one character, so sgn[0] is in range.
            return sgn[0] != '+' && sgn[0] != '-' ? $"+{sgn}" : sgn;
        }

        private static Regex regexStep = new Regex(@"(Step\()(.+)(\))", RegexOptions.Compiled);

        #region Parents
    
        public string Indent()
        {
            return "";
        }

        public string IndentBody()
        {
            return "";
        }
        #endregion
    }
}
