/*
 * Emits one branch of a conditional: the keyword, a parenthesised condition when there is one, and
 * the body inside braces. The nesting level comes from the number after "Operator" in op and sets
 * the indentation. The condition is index-corrected with ForLoopSurrounder.ZeroIndexCorrection and
 * parsed as a RightHandSide so that its identifiers can be listed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProcessCodeLexer;
using ProcessCodeLexer.Constants;
using ProcessCodeTranslator.Constants;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;
using Utl;

namespace ProcessCodeTranslator.CALLEMEX
{
    class IfSubBlockSurrounder : ICodeSurrounder, IConditional
    {
        #region ICodeSurrounder Members
        private const int IndentSize = 4;

        private static string Indentation
            = "                                        ";

        public string KeyWord;
        public string Condition;
        public RightHandSide ConditionExpression;

        public IfSubBlockSurrounder(string op, string opValue, string condition)
        {
            KeyWord = opValue;

            // A suffix that is not an integer gives level 1: "Operator2" yields 2, while a plain
            // "Operator" yields 1.
            var opNo = op.Substring("Operator".Length).Trim();
            if (!Int32.TryParse(opNo, out int level)) level = 1;
            Level = level;

            if (!string.IsNullOrEmpty(condition))
            {
                Condition = ForLoopSurrounder.ZeroIndexCorrection(condition);
                ConditionExpression = new RightHandSide(Condition);
            }
        }

        public int Level { get; private set; }

        public IList<LoopExpression> LoopExpressions { get; private set; }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            strBuilder.Append(KeyWord);
            // With no condition, only the keyword comes before the opening brace.
            strBuilder.Append(string.IsNullOrEmpty(Condition) ? Condition : Condition.WrapIn('(', ')'));
            strBuilder.Append("{\r\n");
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append(Indent());
            strBuilder.Append("}\r\n");
        }

        /// <summary>
        /// Null when the constructor got no condition.
        /// </summary>
        public IList<Identifier> ConditionIds => ConditionExpression?.CPPIdentifiers;
        #endregion
        #region INamespaceProvider Members

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return "";
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }
        #endregion

        #region Parents
        public string Indent()
        {
            // Indent is one level shallower than the body: Level 3 gives 8 spaces here and 12 from
            // IndentBody. Both take a prefix of Indentation, so its length caps the depth.
            return Indentation.Substring(0, Math.Max(Level - 1, 0) * IndentSize);
        }

        public string IndentBody()
        {
            return Indentation.Substring(0, Math.Max(Level, 0) * IndentSize);
        }
        #endregion
    }
}
