/*
 * Holds one parsed rule as a set of text parts and uses it to filter, expand and rewrite SumoCode
 * lines. Construction adds single-argument forms of multi-argument functions to the parts and
 * precomputes the array and sumo-symbol flags. Most other methods read the parts, remove the ones
 * they act on, and write the remaining rule back to the code line's "Rule" property. Expand pulls
 * code lines from a model sheet through function-syntax filtering, handlings, Exists/Exempt/Only
 * checks and attribute validation, and EvaluateSumMulRules uses Expand to rewrite Expression
 * properties into sums or products. markedToDelete collects function parts consumed during
 * expansion until RemoveConsumedFunctions drops them.
 */
using ProcessCodeLexer.Constants;
using ProcessCodeLexer.RuleHandling;
using ProcessCodeReader;
using System;
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeLexer
{
    public sealed class Rule : RuleBase, IClone<Rule>
    {
        #region Instance Fields
        /// <summary>
        /// Attribute definitions whose "Symbol" and "Default" properties ValidateByAttributes
        /// compares against the parts; may be null, which skips that check.
        /// </summary>
        private IList<SumoCode> attributes;
        /// <summary>
        /// Handling overrides grouped by scope text such as "Scope(Instance)". They are shared with
        /// every rule made by CreateFrom, UnionWith or Clone, and null leaves ProcessHandlings
        /// without overrides.
        /// </summary>
        private GroupedList<SumoCode> handlings;
        private bool isArray;
        private bool hasExpressionSumoSymbol;
        private bool hasSumoSymbol;
        private SumoSymbolReplacement sumoSymbolReplacement;
        /// <summary>
        /// Function parts consumed during expansion. They stay in parts until
        /// RemoveConsumedFunctions removes them and clears this set, so later steps of the same
        /// evaluation can still see them.
        /// </summary>
        private readonly HashSet<string> markedToDelete = new HashSet<string>();
        #endregion

        /// <summary>
        /// Keywords whose function parts GetFunctionSyntaxParts leaves out. Matching is by prefix,
        /// so "ModelExcluded(...)" is also caught by "Model".
        /// </summary>
        private static HashSet<string> specialFunctionKeywords = new HashSet<string>()
            { "Exempt", "Only", "Exists", "Model", "ModelExcluded", "sum", "mul", "ToSumoSymbol", "Section", "SumTo" };

        public Rule(string source) : this(source, null, null)
        {
        }

        public Rule(string source, IList<SumoCode> attributes, GroupedList<SumoCode> handlings) : base(source)
        {
            this.attributes = attributes;
            this.handlings = handlings;

            // multiArgFunctions comes from the base. For each of its calls, one single-argument
            // form per ';'-separated argument is added to parts, e.g. f(a;b) adds f(a) and f(b).
            if (multiArgFunctions != null)
                parts.UnionWith(new RuleFunctionCatalog(multiArgFunctions).Functions);

            // An empty rule keeps every flag false and leaves sumoSymbolReplacement null, which
            // ToSumoSymbols, FromSumoSymbols and ApplyExpressionSumoSymbolTo treat as no
            // replacement.
            if (parts.Count == 0) return;
            
            isArray = !(string.IsNullOrEmpty(PeekFirstArrayRule()));
            hasExpressionSumoSymbol = parts.Any(p => p.Contains("FromSumoSymbols"));
            hasSumoSymbol = parts.Any(p => p.Contains("ToSumoSymbol"));
            // Created last because its constructor reads HasExpressionSumoSymbol and
            // HasSumoSymbol, which must already be set.
            sumoSymbolReplacement = new SumoSymbolReplacement(this);
        }

        /// <summary>
        /// Copy used by Clone: attributes and handlings stay shared references, while parts is
        /// copied into a new set so removals on the clone leave the source unchanged.
        /// </summary>
        private Rule(Rule source) : base("")
        {
            attributes = source.attributes;
            handlings = source.handlings;

            if (source.parts.Count == 0) return;

            parts = new HashSet<string>(source.parts);
            isArray = source.isArray;
            hasSumoSymbol = source.hasSumoSymbol;
            hasExpressionSumoSymbol = source.hasExpressionSumoSymbol;
        }

        public Rule CreateFrom(string source) { return new Rule(source, attributes, handlings); }

        /// <summary>
        /// Builds a new rule from this rule's text and source joined by ';'; this instance is not
        /// changed.
        /// </summary>
        public Rule UnionWith(string source) { return new Rule($"{ToString()};{source}", attributes, handlings); }

        public IReadOnlyList<string> Parts => ToList();

        public bool IsArray => isArray;
        public bool HasExpressionSumoSymbol => hasExpressionSumoSymbol;
        public bool HasSumoSymbol => hasSumoSymbol;

        /// <summary>
        /// Returns the first part matching the sum or product pattern, paired with "+" or "*", as
        /// the rule token and operator for EvaluateSumMulRules; with no match both are empty. Parts
        /// is a hash set, so when several parts match, set order decides which is returned.
        /// </summary>
        public (string, string) GetSumMulOperator()
        {
            foreach (var part in parts)
            {
                if (Constants.Rule.RegexSum.IsMatch(part))
                    return (part, "+");
                if (Constants.Rule.RegexMul.IsMatch(part))
                    return (part, "*");
            }

            return ("", "");
        }


        public bool HasSum => parts.Contains("sum");

        public ISet<string> ToSumoSymbols
        {
            get
            {
                return sumoSymbolReplacement == null ? new HashSet<string>() : sumoSymbolReplacement.ToSumoSymbols;
            }
        }

        public ISet<string> FromSumoSymbols
        {
            get
            {
                return sumoSymbolReplacement == null ? new HashSet<string>() : sumoSymbolReplacement.FromSumoSymbols;
            }
        }

        /// <summary>
        /// Function-call parts matched by RegexFunction that do not start with a special keyword;
        /// ExpandByFunctionSyntax and complementary_rule_from choose among these.
        /// </summary>
        public IList<string> GetFunctionSyntaxParts()
        {
            return parts.Where(p => RegexFunction.IsMatch(p) && !specialFunctionKeywords.Any(kw => p.StartsWith(kw))).ToList();
        }

        public void RemoveConsumedFunctions()
        {
            parts.RemoveWhere(p => markedToDelete.Contains(p));
            markedToDelete.Clear();
        }

        /// <summary>
        /// A part equal to an attribute Symbol needs that attribute's Default to be true, and
        /// "Non-" plus the Symbol needs it to be false. For example, with Symbol "Heated" and
        /// Default false, "Non-Heated" passes and "Heated" fails. Matched parts are removed from
        /// parts. Every remaining part must be an array, a function call or one of the listed
        /// keywords, or the rule is invalid. Returns true when there are no parts or no attributes.
        /// </summary>
        public bool ValidateByAttributes()
        {
            if (!parts.Any() || attributes == null || !attributes.Any())
                return true;

            var symbols = new List<string>();
            foreach (var attr in attributes)
            {
                symbols.Add(attr.GetProperty("Symbol"));
            }

            var strippedParts = new List<string>();
            foreach (var part in parts)
            {
                // Replace removes every "Non-" in the part, not only a leading one.
                if (symbols.Contains(part.Replace("Non-", "")))
                {
                    strippedParts.Add(part);
                }
            }

            var valid = true;

            foreach (var part in strippedParts)
            {
                parts.Remove(part);
                var strippedRule = part.Replace("Non-", "");
                // First throws if no attribute has the symbol, but strippedParts only holds
                // symbols that were found in the list above.
                var attributeDefault = attributes.First(a => a.GetProperty("Symbol") == strippedRule).GetProperty("Default").ToBooly();
                // Equal length means the part had no "Non-" and needs Default true; otherwise it
                // needs Default false.
                valid &= strippedRule.Length == part.Length ? attributeDefault.Value : !attributeDefault.Value;
            }

            var allOtherParts = true;
            foreach (var part in parts)
            {
                if (!RegexArray.Match(part).Success &&
                    !(part.Contains('(') && RegexFunction.IsMatch(part)) && 
                    !(part == "Call" || part == "sum" || part == "Section" || part == "Damping" || part == "PlusOne" ||
                    part.Contains("Dimension") || part.Contains("Integer") || part.Contains("Boolean") ||
                      part.Contains("String") || part == "one" || part.Contains("Non-")))
                {
                    //Note that it is not specified how the rules that are not in the list nor end in peek are supposed to be interpreted.
                    //I.e. we don't know if a word-like rule is an attribute or shouldn't be there
                    //There are now symbols that are labels i.e. on the form [STAHeatPump[compressionRefri[used]]], consequently we cannot control
                    //for correctness, thus these are added to this list
                    allOtherParts = false;
                    break;
                }
            }

            return valid && allOtherParts;
        }

        /// <summary>
        /// Gathers the arguments of Model(...) and ModelExcluded(...) parts; with none, the rule
        /// applies to every model. Otherwise the result is exclusion XOR overlap: Model(A) with
        /// models {A} gives false ^ true = true, and ModelExcluded(A) with {A} gives true ^ true =
        /// false. One ModelExcluded part turns all listed models into exclusions.
        /// </summary>
        internal bool ValidateModels(IEnumerable<string> modelNames)
        {
            var selectedModels = new HashSet<string>();
            bool excluded = false;

            foreach (var part in parts)
            {
                if (RegexFunction.IsMatch(part) && part.StartsWith("Model"))
                {
                    if (part.StartsWith("ModelExcluded"))
                        excluded = true;

                    selectedModels.Add(SourceCodeExtension.RegexArg.Match(part).Value);
                }
            }

            if (selectedModels.Count == 0) return true;

            return excluded ^ selectedModels.Intersect(modelNames).Any();
        }

        #region Variable type

        /// <summary>
        /// Checks the type keywords in a fixed order, so a rule holding both "Integer" and "String"
        /// reports "Integer"; returns null when no type keyword is present.
        /// </summary>
        public string GetVariableType()
        {
            if (parts.Contains("Dimension"))
                return "Dimension";
            if (parts.Contains("Integer"))
                return "Integer";
            if (parts.Contains("Boolean"))
                return "Boolean";
            if (parts.Contains("String"))
                return "String";

            return null;
        }
        #endregion

        #region Array Sum Handling

        /// <summary>
        /// Returns whether a "sum" part was present and removed.
        /// </summary>
        public bool RemoveArraySum() { return parts.Remove("sum"); }
        #endregion

        #region Min / Max Handling
        /// <summary>
        /// Lets MinMaxExpansion rewrite the code line's Expression. When it returns the consumed
        /// rule part, that part is removed and both Expression and the shortened Rule are written
        /// back. Lines without an Expression are left unchanged.
        /// </summary>
        public void EvaluateMinMax(SumoCode source)
        {
            var expression = source.GetProperty("Expression");

            if (string.IsNullOrEmpty(expression)) return;

            string min;
            var rule = MinMaxExpansion.Expand(this, expression, out min);
            if (rule != null)
            {
                parts.Remove(rule);
                expression = min;
                source.SetProperty("Expression", expression);
                source.SetProperty("Rule", ToString());
            }
        }
        #endregion

        #region Array Index Handling
        /// <summary>
        /// Moves a sum-N part and its handling keyword from the rule into a "$"-prefixed property
        /// on the code line, so part p becomes property "$p". Without a handling keyword, the first
        /// entry of SumNhandlings is used. Nothing changes when no sum-N part is present.
        /// </summary>
        internal void DistributeArray(SumoCode source)
        {
            string rSumN = null;
            string shandling = null;
            foreach (var part in parts)
            {
                if (Constants.Rule.RegexSumN.IsMatch(part))
                    rSumN = part;
                else if (Constants.Rule.SumNhandlings.Contains(part))
                    shandling = part;

                // Stops once both are found; with several candidates, set order decides which ones
                // are used.
                if (!string.IsNullOrEmpty(rSumN) && !string.IsNullOrEmpty(shandling))
                    break;
            }

            if (string.IsNullOrEmpty(rSumN)) return;

            source.SetProperty($"${rSumN}", string.IsNullOrEmpty(shandling) ? Constants.Rule.SumNhandlings.First() : shandling);
            parts.Remove(rSumN);

            if (!string.IsNullOrEmpty(shandling))
                parts.Remove(shandling);

            source.SetProperty("Rule", this.ToString());
        }
        #endregion

        #region Custom Rules Handling
        
        /// <summary>
        /// Takes a SumoCode that is an Equation/Variable/String and expands it using the given model/item rules
        /// If the expansion yields new code lines, replaces the original Expression term with the expansion.
        /// </summary>
        /// <param name="source">Equation/Variable/String code line to be expanded</param>
        /// <param name="modelController">The model controller containing the model rules</param>
        /// <param name="rule">Original rule token</param>
        /// <param name="op">Operator token addition ( + ) or multiplication ( * ) </param>
        /// <returns>True if expansion was performed</returns>
        public bool EvaluateSumMulRules(SumoCode source, ExpansionSource modelController, string rule, string op)
        {
            // Finds the first non-special function part containing the expandable text, marks it
            // consumed, and returns a rule whose argument is replaced by the text after ':'. For
            // example, an argument "Bui:Wal" yields a rule with argument "Wal". Returns null when
            // no such part exists, and throws when the argument does not hold exactly one ':'.
            Rule complementary_rule_from(string expandable)
            {
                var complementaryPart = GetFunctionSyntaxParts().FirstOrDefault(p => p.Contains(expandable));
                if (string.IsNullOrEmpty(complementaryPart))
                    return null;

                // if Exempt(x) was found then we drop it from our parts by using = { markedToDelete }, so it won't be used when we return
                markedToDelete.Add(complementaryPart);

                var extracted = SourceCodeExtension.RegexArg.Match(complementaryPart).Value;
                var kv = extracted.Split(':');
                if (kv.Length != 2)
                {
                    throw new GUIFriendlyException("Syntax Error in rule", "@ERROR_CALLEMEX_SYNTAXERRORINRULE", ExceptionSource.ProcessCode)
                    {
                        Data = { [ExDataKey.PropertyName] = "Rule", [ExDataKey.PropertyValue] = complementaryPart }
                    };
                }

                return new Rule(SourceCodeExtension.RegexArg.Replace(complementaryPart, kv[1]), attributes, handlings);
            }

            var expansion_performed = false;
            // The names are copied with ToList before the loop, which calls SetProperty on the
            // same code line. Each property whose name starts with "Expression" is expanded
            // separately with the same rule and operator.
            foreach (var key in source.PropertyNames.ToList())
            {
                if (key.StartsWith("Expression"))
                {
                    var expression = source.GetProperty(key);

                    // Finds the model id, sheet and optional property for the rule's argument,
                    // then expands that sheet with the complementary rule if one exists, or with
                    // this rule otherwise. It joins one parenthesized copy of the expression per
                    // expanded line, with the argument replaced by that line's property value. For
                    // example, expression "2*X" with argument X, lines with symbols a and b, and
                    // op "+" gives "(2*a)+(2*b)".
                    string sum_expand()
                    {
                        // now modelWith is the expandable e.g. Bui:Wal[][x] in sum(Bui:Win[][x];Bui:Wal[][x] ;Bui:Wal[][x] ;...)
                        var modelWith = SourceCodeExtension.RegexArg.Match(rule).Value;
                        var modelId = modelController.ModelIdFrom(modelWith);
                        if (modelId == null)
                            throw new GUIFriendlyException("Model cannot be extracted from rule", "@ERROR_CALLEMEX_SYNTAXERRORINRULE", ExceptionSource.ProcessCode)
                            {
                                Data = { [ExDataKey.PropertyName] = "Rule", [ExDataKey.PropertyValue] = rule }
                            };

                        var (sheetName, prop) = Expandable.ExtractInfo(modelWith, modelController.GetModelPattern(modelId));

                        // try find if Exempt(x) rules was in the parts
                        var complementaryRule = complementary_rule_from(modelWith);
                        // the rule specific to the Exempt(x) found contains all the rules specific to sum        else use the original rule
                        var r = complementaryRule ?? this;
                        // exempevaluated expandable e.g. Architecture.iegb where all symbols excluded by Exempt(x)
                        var exEvaluated = r.Expand(modelController.Get(modelId), sheetName);
                        if (modelWith.Contains("SV"))
                            exEvaluated = Expandable.GetSVSubset(exEvaluated, modelWith);
                        // An empty result makes the caller leave this Expression unchanged and not
                        // count it as an expansion.
                        if (exEvaluated.Count == 0) return "";                     // sum(Exempt-all) -> Exempt-all has zero elements

                        var results = new List<string>();
                        // Without a property from ExtractInfo the line's Symbol is used, and only
                        // in that case is the sumo-symbol replacement applied.
                        var prop_ = prop ?? "Symbol";
                        foreach (var code in exEvaluated)
                        {
                            var symbolOrKey = code.GetProperty(prop_);
                            if (prop_ == "Symbol" && r.HasSumoSymbol)
                            {
                                symbolOrKey = r.ApplySumoSymbolTo(symbolOrKey, code.GetProperty("$sumoSymbol"));
                            }
                            results.Add((expression.Replace(modelWith, symbolOrKey)).WrapIn('(', ')'));
                        }
                        return string.Join(op, results);
                    }

                    // e.g. sum(x)
                    var sumExpanded = sum_expand();
                    if (!string.IsNullOrEmpty(sumExpanded))
                    {
                        expansion_performed = true;
                        source.SetProperty(key, sumExpanded);
                    }
                }
            }

            // The rule token and any consumed function parts are removed whether or not an
            // expansion happened.
            parts.Remove(rule);
            
            RemoveConsumedFunctions();

            if (expansion_performed)
            {
                // After an expansion the line is marked with "$defer", and its Rule is rewritten
                // without the consumed parts.
                source.SetProperty("$defer", "1");
                source.SetProperty("Rule", this.ToString()); // $rule changed after sum expansion
            }
                
            return expansion_performed;
        }

        #endregion

        public void ExpandRuleArgs(ExpansionSource modelController) { Import(ExemptExpansion.Expand(modelController, this)); }

        /// <summary>
        /// Moves the first ToSumoSymbol part from the rule onto the code line: the part is removed,
        /// the shortened rule is written to "Rule", and its argument is stored as "$sumoSymbol",
        /// which EvaluateSumMulRules later reads.
        /// </summary>
        internal void AddSumoSymbolTo(SumoCode source)
        {
            if (parts.Count == 0) return;

            var sumoSymbol = parts.FirstOrDefault(p => p.Contains("ToSumoSymbol"));
            if (sumoSymbol != null)
            {
                parts.Remove(sumoSymbol);

                source.SetProperty("Rule", ToString());
                sumoSymbol = SourceCodeExtension.RegexArg.Match(sumoSymbol).Value;
                source.SetProperty("$sumoSymbol", sumoSymbol);
            }
        }

        /// <summary>
        /// An empty sumoSymbol keeps the symbol, and without a replacement object the sumo symbol
        /// itself is returned. Otherwise the first ToSumoSymbol argument found in the symbol is
        /// replaced by it.
        /// </summary>
        internal string ApplySumoSymbolTo(string symbol, string sumoSymbol)
        {
            if (string.IsNullOrEmpty(sumoSymbol)) return symbol;
            
            if (sumoSymbolReplacement == null) return sumoSymbol;

            return sumoSymbolReplacement.ReplaceSymbol(symbol, sumoSymbol);
        }

        internal string ApplyExpressionSumoSymbolTo(string expression, Dictionary<string, string> toSumoSymbols)
        {
            return sumoSymbolReplacement == null ? expression : sumoSymbolReplacement.ReplaceExpression(expression, toSumoSymbols);
        }

        /// <summary>
        /// Every Exists(...) argument must be the Symbol of some expanded line; with no Exists
        /// parts the check passes.
        /// </summary>
        private bool ValidateExistsRule(IList<SumoCode> expansion)
        {
            var existsRules = new HashSet<string>();
            foreach (var part in parts)
            {
                if (part.Contains("Exists"))
                    existsRules.Add(SourceCodeExtension.RegexArg.Match(part).Value);
            }

            var symbols = new HashSet<string>();
            foreach (var code in expansion)
            {
                symbols.Add(code.GetProperty("Symbol"));
            }

            foreach (var rule in existsRules)
            {
                if (!symbols.Contains(rule))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Collects the arguments of parts containing "Exempt"; Expand passes them to
        /// ExpansionSymbol.SkipExemptMatch.
        /// </summary>
        internal ISet<string> GenerateExempts()
        {
            var exempts = new HashSet<string>();
            foreach (var part in parts)
            {
                if (part.Contains("Exempt"))
                    exempts.Add(SourceCodeExtension.RegexArg.Match(part).Value);
            }

            return exempts;
        }

        /// <summary>
        /// Collects the arguments of parts containing "Only"; Expand passes them to
        /// ExpansionSymbol.SkipNonExemptMatch.
        /// </summary>
        internal ISet<string> GenerateNonExempts()
        {
            var nonexempts = new HashSet<string>();
            foreach (var part in parts)
            {
                if (part.Contains("Only"))
                    nonexempts.Add(SourceCodeExtension.RegexArg.Match(part).Value);
            }

            return nonexempts;
        }

        /// <summary>
        /// Expands a model sheet into code lines and filters them. Exceptions from the
        /// function-syntax step carry the model name, and any other exception is wrapped into a
        /// GUIFriendlyException. A failed Exists check returns an empty list. A line is dropped if
        /// it matches the Exempt or Only checks. A line with its own Rule is parsed with this
        /// rule's attributes and handlings, dropped if that rule fails ValidateByAttributes, and
        /// has its ToSumoSymbol moved onto the line before the checks run again.
        /// </summary>
        public IList<SumoCode> Expand(SourceCode model, string sheetName)
        {
            IList<SumoCode> expansion;
            try
            {
                expansion = ExpandByFunctionSyntax(model, sheetName);
            }
            catch (GUIFriendlyException x)
            {
                x.Data[ExDataKey.Model] = model.Name;
                throw;
            }
            catch (Exception ex)
            {
                throw new GUIFriendlyException(ex.Message, "@ERROR_CALLEMEX_MODELERROR", ExceptionSource.Sumo)
                {
                    Data = { [ExDataKey.Model] = model.Name, [ExDataKey.ExceptionMessage] = ex.Message }
                };
            }

            var newExpansion = new List<SumoCode>();
            
            var exempts = GenerateExempts();
            var nonExempts = GenerateNonExempts();

            if (!ValidateExistsRule(expansion))
                return newExpansion;
            
            foreach (var code in expansion)
            {
                if (ExpansionSymbol.SkipExemptMatch(code, exempts)) continue;
                if (ExpansionSymbol.SkipNonExemptMatch(code, nonExempts)) continue;

                var codeRule = code.GetProperty("Rule");
                if (string.IsNullOrEmpty(codeRule))
                {
                    newExpansion.Add(code);
                    continue;
                }              

                var rule = CreateFrom(codeRule);

                if (!rule.ValidateByAttributes())
                    continue;

                rule.AddSumoSymbolTo(code);

                // Repeated because AddSumoSymbolTo may have set "$sumoSymbol" and rewritten "Rule"
                // on the line.
                if (ExpansionSymbol.SkipExemptMatch(code, exempts)) continue;
                if (ExpansionSymbol.SkipNonExemptMatch(code, nonExempts)) continue;

                newExpansion.Add(code);
            }

            return newExpansion;
        }

        /// <summary>
        /// Works from function parts without ':'. With none, it returns every line the $name query
        /// selects for the sheet. Otherwise header functions are resolved by TableHeaderExpansion,
        /// which can remove entries from ruleFunctions through ref, and the remaining functions
        /// filter by column. When headers resolve all functions, the original function parts are
        /// marked consumed. A sheet without tables gives an empty list.
        /// </summary>
        private IList<SumoCode> ExpandByFunctionSyntax(SourceCode model, string sheetName)
        {
            var query = new CodeQueryFilter();
            query.SetProperty("$name", null);

            IList<string> ruleFunctions = GetFunctionSyntaxParts().Where(part => !part.Contains(':')).ToList();

            if (ruleFunctions.Count == 0)
            {
                var allSymbols = model.GetTaggedCode<SumoCode>(sheetName, query, SourceCodeExtension.NotEqual);
                return ProcessHandlings(allSymbols, model.Name);
            }

            var tables = model.GetTablesOf(sheetName);
            if (tables.Count == 0) return Empty<SumoCode>.Elements;

            // Copy taken before TableHeaderExpansion may shrink ruleFunctions, so that all
            // original function parts can be marked consumed.
            var fnNames = ruleFunctions.ToList();
            var tableExpansion = TableHeaderExpansion.Expand(ref ruleFunctions, tables);
            
            // all function references where table header references
            if (ruleFunctions.Count == 0)
            {
                markedToDelete.UnionWith(fnNames);
                return ProcessHandlings(tableExpansion, model.Name);
            }

            // When header functions matched nothing, column filtering runs on every tagged line of
            // the sheet instead.
            if (!tableExpansion.Any())
            {
                tableExpansion = model.GetTaggedCode<SumoCode>(sheetName, query, SourceCodeExtension.NotEqual);
            }

            tableExpansion = ProcessHandlings(tableExpansion, model.Name);
            tableExpansion = TableColumnExpansion.Expand(ruleFunctions, tableExpansion);

            // all functions references table headers and columns
            if (ruleFunctions.Count == 0)
            {
                markedToDelete.UnionWith(fnNames);
                return tableExpansion;
            }

            return tableExpansion;
        }

        /// <summary>
        /// Applies handling overrides in place: first those under the scope formed by putting the
        /// model name into "Scope(arg)", then those under "Scope(Instance)". For the same Symbol,
        /// the generic default therefore overwrites the model one.
        /// </summary>
        private IList<SumoCode> ProcessHandlings(IList<SumoCode> expansion, string modelName)
        {
            var modelHandling = Empty<SumoCode>.Elements;
            var genericHandling = Empty<SumoCode>.Elements;

            if (handlings != null)
            {
                var scopeModel = SourceCodeExtension.RegexArg.Replace("Scope(arg)", modelName);
                modelHandling = handlings.GetRange(scopeModel);
                genericHandling = handlings.GetRange("Scope(Instance)");
            }

            ReplaceHandlings(expansion, modelHandling);
            ReplaceHandlings(expansion, genericHandling);

            return expansion;
        }

        /// <summary>
        /// For each line, the first override with the same Symbol supplies its Default as the
        /// line's Handling; lines without a match keep theirs.
        /// </summary>
        private static void ReplaceHandlings(IList<SumoCode> expansion, IList<SumoCode> handlingOverrides)
        {
            if (handlingOverrides == null || !handlingOverrides.Any())
                    return;

            foreach (var codeLine in expansion)
            {
                var handlingCode = handlingOverrides.FirstOrDefault(ho => ho.GetProperty("Symbol") == codeLine.GetProperty("Symbol"));
                if (handlingCode != null)
                    codeLine.SetProperty("Handling", handlingCode.GetProperty("Default"));
            }
        }

        public Rule Clone()
        {
            return new Rule(this);
        }
    }
}
