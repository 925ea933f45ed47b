/*
 * Turns SumoCode rows, which are property bags read from the model sheets, into model code.
 * ToModelCode resolves the two sides and the variable role and index-corrects both sides. When the
 * rule has an array part, it wraps the statement in a ModelCodeBlock with a ForLoopSurrounder.
 * ToArrayModelCode splits a row's ranged Expression or Default properties into separate rows,
 * gives each range its own loop surrounder, and nests the resulting blocks in an outer block.
 * Roles come from the "$role" property through varRoleConversion, with a fallback that depends on
 * the overload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ProcessCodeLexer;
using ProcessCodeReader;
using ProcessCodeTranslator.Constants;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;
using Utl;
using LexerConstants = ProcessCodeLexer.Constants;

namespace ProcessCodeTranslator.CALLEMEX
{
    static class SumoCodeExtension
    {
        // Table Column names. Unfortunately these can't be found in Constants (Excel dependence), so we define and use them on our use
        // not the best solution, but otherwise, to run unit test without Excel, we should change the exising libExcel architecture

        private const string MinIndex = "$from";
        private const string MaxIndex = "$to";
        private const string DataComm = "DataComm";
        private const string Final = "Final";

        /// <summary>
        /// Maps the short "$role" values to VariableRole; a value not listed here is treated as
        /// missing.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, VariableRole> varRoleConversion = new()
        {
            { "par", VariableRole.Parameter },
            { "dt", VariableRole.Derivative },
            { "sv", VariableRole.StateVariable },
            { "asv", VariableRole.AccumulatedStateVariable },
            { "adt", VariableRole.AccumulatedDerivative },
            { "alg", VariableRole.Algebraic },
            { "dim", VariableRole.Dimension },
            { "sys", VariableRole.SystemState },
            { "const", VariableRole.Constant },
        };

        #region public methods

        /// <summary>
        /// Known roles win; a missing or unknown "$role" falls back to GetVariableRoleByBlock, so
        /// "xyz" in block "Final" gives Algebraic.
        /// </summary>
        internal static VariableRole GetVariableRole(this SumoCode source, string codeBlockName)
        {
            var roleString = source.GetProperty("$role");

            if(!string.IsNullOrEmpty(roleString)&& varRoleConversion.TryGetValue(roleString, out var role))
            {
                return role;
            }
            else
            {
                return GetVariableRoleByBlock(codeBlockName);
            }

        }

        /// <summary>
        /// Unlike the overload above, an unrecognised role gives VariableRole.Undefined.
        /// </summary>
        internal static VariableRole GetVariableRole(this SumoCode source)
        {
            var roleString = source.GetProperty("$role");
           
            if(!string.IsNullOrEmpty(roleString)&& varRoleConversion.TryGetValue(roleString, out var role))
            {
                return role;
            }
          
            return VariableRole.Undefined;
            
        }


        /// <summary>
        /// Only DataComm and Final map to Algebraic; every other block name, including null, gives
        /// SystemState.
        /// </summary>
        internal static VariableRole GetVariableRoleByBlock(string block)
        {
            if (block == DataComm || block == Final)
            {
                return VariableRole.Algebraic;
            }

            return VariableRole.SystemState;
        }

        /// <summary>
        /// Returns "" instead of null when Target is absent.
        /// </summary>
        internal static string GetAlgebraicLoopTarget(this SumoCode source)
        {
            var target = source.GetProperty("Target");
            return string.IsNullOrEmpty(target) ? "" : target;
        }

        /// <summary>
        /// ArrayDistributionConfig is a struct, so both fields are set before it is returned. The
        /// first property name that starts with "$s" and matches RegexSumN wins: its name without
        /// '$' becomes SumN and its value becomes Handling. With no match, both stay null.
        /// </summary>
        private static ArrayDistributionConfig PrepArrayDistributionConfig(SumoCode codeLine)
        {
            ArrayDistributionConfig adc;
            adc.SumN = null;
            adc.Handling = null;
            foreach (var sm in codeLine.PropertyNames)
            {
                if (sm[0] == '$' && sm[1] == 's' && LexerConstants.Rule.RegexSumN.IsMatch(sm))
                {
                    adc.SumN = sm.Replace("$", "");
                    adc.Handling = codeLine.GetProperty(sm);
                    break;
                }
            }
            return adc;
        }

        internal static ISortableModelCode ToModelCode(this SumoCode codeLine, string codeBlockName, string codeSectionName)
        {
            var parent = CreateParent(codeLine);

            var symbol = codeLine.GetProperty("Symbol");

            // ExtractSides runs first and throws when either side is empty, before any loop
            // surrounder is built.
            var (lhs, rhs) = ExtractSides(codeLine, codeBlockName);
            var fls = CreateFls(codeLine, ref symbol, out var rules);

            // Both sides are index-corrected, so a left side "X[i]" becomes "X[i-1]".
            symbol = ForLoopSurrounder.ZeroIndexCorrection(lhs);
            var lhsModelCode = new LeftHandSide(symbol, fls, rules, parent,
                GetVariableRole(codeLine, codeBlockName),
                codeLine.GetProperty("Unit"))
            {
                TypedId =
                {
                    ArrayDistribution = PrepArrayDistributionConfig(codeLine)
                }
            };

            // $sumoSymbol and the limits are copied onto the typed identifier as read, without
            // index correction.
            var sumoSymbol = codeLine.GetProperty("$sumoSymbol");
            lhsModelCode.TypedId.SumoSymbol = sumoSymbol;

            var lowLimitStr = codeLine.GetProperty("Low limit");
            var highLimitStr = codeLine.GetProperty("High limit");
            lhsModelCode.TypedId.LowLimit = lowLimitStr;
            lhsModelCode.TypedId.HighLimit = highLimitStr;
            var rmc = ForLoopSurrounder.ZeroIndexCorrection(rhs);

            var mc = new ModelCode(lhsModelCode, rmc, "", codeBlockName, codeSectionName, parent)
            {
                PUname = codeLine.GetProperty("$pu"),
                UserInfo =codeLine,
                IsParamRole = codeLine.GetProperty("$role") == "par"
            };

            ISortableModelCode res = mc;

            // With an array rule, the surrounder becomes the statement's code surrounder,
            // namespace provider and parent, and the statement is wrapped in a one-element block
            // marked CanBeLoopbreaker; otherwise the bare ModelCode is returned.
            if (fls != null)
            {
                mc.LeftHandSide.CodeSurrounder = fls;
                mc.LeftHandSide.NamespaceProvider = fls;
                mc.Parent = fls;
                res = new ModelCodeBlock(new List<ISortableModelCode> { mc }, null, parent)
                {
                    CodeLocation = new CodeLocation(codeBlockName, codeSectionName),
                    CanBeLoopbreaker = true,
                    IsParamRole = mc.IsParamRole
                };
            }

            return res;
        }

        /// A{$from}=5
        /// A{$from}=Calc(x{$from})
        /// A{$from}= x{$index}+y{$index}
        internal static ISortableModelCode ToArrayModelCode(this SumoCode codeLine, string codeBlockName, string codeSectionName)
        {
            // This index symbol is shared by every range's loop, statement and block.
            var fromRow = LexerExtension.ExtractIndexSymbol(codeLine);
            var ns = codeLine.GetProperty("$ns");
            var parent = new EmptyParent(ns);

            // Parameters take their values from Default properties, all other roles from
            // Expression properties.
            var isPar = codeLine.GetProperty("$role") == "par";
            var adc = PrepArrayDistributionConfig(codeLine);

            var nativeRule = codeLine.GetProperty("Rule");
            var rule = new Rule(nativeRule);
            // tag is the text after the last "__" of the array rule, e.g. "PU__N" gives "N", and
            // it is "" when there is no separator.
            var itrRule = rule.PeekFirstArrayRule().Trim(LexerConstants.Expansion.ArrayNotationChars);
            var id = itrRule.LastIndexOf(Decoration.CppSeparator);
            var tag = id>-1 ? itrRule.Substring(id + 2) : "";
         
            var name = codeLine.GetProperty("Symbol");

            var exp = ExtractArrayExpression(codeLine, isPar);
            var itrE = exp.GetEnumerator();

            var blocks = new List<ISortableModelCode>();
            while (itrE.MoveNext())
            {
                var ind1From = itrE.Current.GetProperty(MinIndex);
                // A bound that contains the tag has every identifier in it replaced by the full
                // array rule, so "N-1" becomes "PU__N-1". With an empty tag, Contains is true for
                // any non-null bound.
                if (ind1From?.Contains(tag) == true)
                {
                    ind1From = Decoration.RegexArraySizeVariable.Replace(ind1From, itrRule);
                }

                var ind1To = itrE.Current.GetProperty(MaxIndex);
                if (ind1To?.Contains(tag) == true)

                {
                    ind1To = Decoration.RegexArraySizeVariable.Replace(ind1To, itrRule);
                }

                // The same Rule object is passed for every range. A range with a start but no end
                // yields a loop without an upper bound, which Surround emits as a plain statement.
                var fls = ForLoopSurrounder.Create(rule, fromRow, ind1From, ind1To);
                fls.Namespace = ns;

                var lc = new LeftHandSide(name, fls, rule.Parts.ToList(), parent, GetVariableRole(codeLine, codeBlockName),
                codeLine.GetProperty("Unit"))
                            {
                                TypedId = {ArrayDistribution = adc}
                            };
                
                var sumoSymbol = codeLine.GetProperty("$sumoSymbol");
                lc.TypedId.SumoSymbol = sumoSymbol;
                
                var lowLimitStr = codeLine.GetProperty("Low limit");
                var highLimitStr = codeLine.GetProperty("High limit");
                lc.TypedId.LowLimit = lowLimitStr;
                lc.TypedId.HighLimit = highLimitStr;

                // Each split row holds its value under the plain "Default" or "Expression" key,
                // which ExtractArrayExpression sets.
                var rightHand = isPar ? itrE.Current.GetProperty("Default") : itrE.Current.GetProperty("Expression");
                var mc = new ModelCode(lc, rightHand, fromRow, codeBlockName, codeSectionName, fls)
                {
                    PUname = codeLine.GetProperty("$pu")
                };

                // Each range gets its own one-statement block, and the outer block gathers them in
                // the order the property names were enumerated.
                var modelCodeBlock = new ModelCodeBlock(new List<ISortableModelCode> { mc }, null, parent)
                {
                    CodeLocation = new CodeLocation(codeBlockName, codeSectionName),
                    ArrayIndexer = fromRow,
                    SortingMode = SortingMode.NoSort
                };

                blocks.Add(modelCodeBlock);
            }

            var res = new ModelCodeBlock(blocks, null, parent)
            {
                CodeLocation = new CodeLocation(codeBlockName, codeSectionName),
                ArrayIndexer= fromRow,
                SortingMode = SortingMode.NoSort,
                CanBeLoopbreaker = true,
                IsParamRole = isPar,
            };

            return res;
        }

        /// <summary>
        /// Creates one SumoCode per property whose name starts with "Default" for parameters or
        /// with "Expression" otherwise, copying Symbol and the value. When the name matches
        /// RegexArrayExpressionIndexer, bounds come from RegexArrayBoundaries and fill both $from
        /// and $to. Otherwise Decoration.RegexArrayExpression is used, so "Expression 3" sets only
        /// $from to "3". A row with no bounds loops over the whole array.
        /// </summary>
        private static IList<SumoCode> ExtractArrayExpression(SumoCode arrayBlock, bool isPar)
        {
            var list = new List<SumoCode>();

            var pns = isPar ?
                arrayBlock.PropertyNames.Where(pn => pn.StartsWith("Default")) :
                arrayBlock.PropertyNames.Where(pn => pn.StartsWith("Expression"));

            foreach (var prop in pns)
            {
                var sc = new SumoCode();
                sc.SetProperty("Symbol", arrayBlock.GetProperty("Symbol"));
                sc.SetProperty(isPar ? "Default" : "Expression", arrayBlock.GetProperty(prop));
                list.Add(sc);

                var m = LexerConstants.Expansion.RegexArrayExpressionIndexer.Match(prop);
                if (m.Success)
                {
                    m = LexerConstants.Expansion.RegexArrayBoundaries.Match(m.Groups[3].Value);
                    if (m.Success)
                    {
                        sc.SetProperty(MinIndex, m.Groups[2].Value);
                        sc.SetProperty(MaxIndex, m.Groups[4].Value);
                    }
                }
                else
                {
                    m = Decoration.RegexArrayExpression.Match(prop);
                    if (m.Success)
                    {
                        sc.SetProperty(MinIndex, m.Groups[2].Value);
                    }
                }
            }

            return list;
        }

        #endregion
        #region private stufs

        /// <summary>
        /// A "$type" of "Newton-Raphson" yields an NREntry built from Symbol, Target, Value,
        /// Minimum and Maximum, with the "$ns" EmptyParent as its parent; any other type returns
        /// that EmptyParent directly.
        /// </summary>
        private static INamespaceProvider CreateParent(this SumoCode codeLine)
        {
            var ep= new EmptyParent(codeLine.GetProperty("$ns"));

            return codeLine.GetProperty("$type") == "Newton-Raphson"
                   ? (INamespaceProvider)new NREntry(codeLine.GetProperty("Symbol"),
                       codeLine.GetProperty("Target"), codeLine.GetProperty("Value"))
                   {
                       Minimum = codeLine.GetProperty("Minimum"), Maximum = codeLine.GetProperty("Maximum"),
                       Parent = ep
                   }
                   : ep;
        }


        /// <summary>
        /// Returns null when the rule has no array part. Otherwise the loop runs from 1 to the
        /// bracket-stripped rule, e.g. "[N]" gives 1 to N with the default running indexer, and
        /// that bound is also stored as the Dimension. rules receives all rule parts in either
        /// case.
        /// </summary>
        private static ForLoopSurrounder CreateFls(SumoCode codeLine, ref string symbol, out IList<string> rules)
        {

            ForLoopSurrounder fls = null;

            var rule = new Rule(codeLine.GetProperty("Rule"));

            var ruleStr = rule.PeekFirstArrayRule();

            if (!string.IsNullOrEmpty(ruleStr))
            {
                var to = ruleStr.Trim('[', ']');
                fls = ForLoopSurrounder.Create(rule, "", "", to);

                fls.Namespace = codeLine.GetProperty("$ns");
                fls.LoopExpressions.First().Dimension = to;
              
            }

            rules = rule.Parts.ToList();
            return fls;

        }

        /// <summary>
        /// Solver rows in the Integrated, Equilibrium, ZeroTime and Algebraic blocks return early
        /// without the empty-side checks: Newton-Raphson uses Value, and SolverConfiguration uses
        /// Target or "".
        /// </summary>
        private static (string, string) ExtractSides(SumoCode codeLine, string codeBlockName)
        {
            var nrtype = codeLine.GetProperty("$type");

            var symbol = codeLine.GetProperty("Symbol");

            if((codeBlockName == "Integrated"
                || codeBlockName == "Equilibrium"
                || codeBlockName == "ZeroTime"
                || codeBlockName == "Algebraic") )
            {
                if( nrtype == "Newton-Raphson")
                {
                    return (symbol, codeLine.GetProperty("Value"));
                }
                else if(nrtype== "SolverConfiguration")
                {
                    return (symbol, codeLine.GetAlgebraicLoopTarget());
                }
            }
           
            var rightHand = "";
            // Other rows pick the right side by role: par reads Default, dim reads Default and
            // then Expression, const reads Value and prefixes the symbol with
            // Decoration.ConstantNamespace, and anything else reads Expression.
            switch (codeLine.GetProperty("$role"))
            {
                case "par":
                    rightHand = codeLine.GetProperty("Default");
                    break;
                case "dim":
                    // in Shape sheet for i = num, 
                    // Symbol = i , Default = NULL , Expression = 9
                    // Almost always Expression is used but in Scenario sheet
                    // for i = num,    15 , 5 , 15 
                    // both are filled depending on number of port (which is not know before reading all shape sheets
                    // so we read Default first
                    rightHand = codeLine.GetProperty("Default");
                    if (!string.IsNullOrEmpty(rightHand)) break;
                    rightHand = codeLine.GetProperty("Expression");
                    break;
                case "const":
                    symbol = Decoration.ConstantNamespace+symbol;
                    rightHand = codeLine.GetProperty("Value");
                    break;
                default:
                    rightHand = codeLine.GetProperty("Expression");
                    break;
            }
            // For const the prefix makes the symbol non-empty, so only a missing right side can
            // throw for it. Both exceptions carry the row and the process unit in Data.
            if (string.IsNullOrEmpty(symbol))
            {
                throw new Utl.GUIFriendlyException(Messages.LefthandsideError, "@ERROR_LEFTHANDSIDEERROR", ExceptionSource.ProcessCode)
                {
                    Data =
                    {
                        [ExDataKey.Row] = codeLine.GetProperty("$row"),
                        [ExDataKey.ProcessUnit] = codeLine.GetProperty("$pu"),
                    }
                };
            }

            if (string.IsNullOrEmpty(rightHand))
            {
                throw new Utl.GUIFriendlyException(Messages.RighthandsideError, "@ERROR_RIGHTHANDSIDEERROR", ExceptionSource.ProcessCode)
                {
                    Data =
                    {
                        [ExDataKey.Row] = codeLine.GetProperty("$row"),
                        [ExDataKey.ProcessUnit] = codeLine.GetProperty("$pu"),
                        [ExDataKey.Symbol] = symbol
                    }
                };
            }

            return (symbol, rightHand);
        }
        #endregion
    }
}
