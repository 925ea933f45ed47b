/*
 * Turns grouped process-code lines into model-code objects in the plant's model code container.
 * ToModelCode walks each unit group and buckets its lines by table name, then by their $info text.
 * It parses that text into one or more block/section locations and hands each bucket to a local
 * converter chosen by the first line's $type. The local functions share the codeLocs struct, the
 * table dictionary, the running line count and the list of state-event calls, so locations must be
 * parsed before a bucket is converted. State-event calls are gathered across all units and added
 * only after the last unit. EmptyParent supplies a fallback namespace provider and EventCall
 * builds the function-call code for "Call" rules.
 */
using ProcessCodeLexer;
using ProcessCodeReader;
using ProcessCodeTranslator.Constants;
using ProcessCodeTranslator.Events;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;
using SumoModelTranslator.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeTranslator.CALLEMEX
{
    /// <summary>
    /// Entry point of the translation; holds ToModelCode and the small location buffer it fills per
    /// info bucket.
    /// </summary>
    internal static class Convert
    {
        /// <summary>
        /// Returns the number of code lines converted, counting a line once per code location it is
        /// emitted to: a bucket of 3 lines whose info is "Codelocation(Dynamic; Event)" adds 6.
        /// Returns 0 as soon as generation is cancelled, even though earlier units have already
        /// been added to the container.
        /// </summary>
        internal static int ToModelCode(GroupedList<SumoCode> sumoCode,IntegratedModel plant)
        {

            var container = plant.ModelCodeContainer;
            var codeLinesByTableName = new Dictionary<string, List<SumoCode>>();
            // codeLocs is a struct captured by the local functions, so they all share one
            // variable: extract_multi_codelocations writes it and convert_code_lines reads it.
            CodeLocations codeLocs = new CodeLocations();
            // Room for ten block/section pairs per info text, so a Codelocation list must not name
            // more than ten entries.
            codeLocs.Blocks = new string[10];
            codeLocs.Sections = new string[10];
            int codeLineCount = 0;
            // Table names of the current unit in first-seen order; the dictionary is only used for
            // lookup.
            var tableNames = new List<string>();
            var stateEventCall = new StateEventCall();
            // Collected from every unit and moved into the StateEvent block after the unit loop.
            var stateEventFunctions = new List<StateEventFunctionCall>();

            foreach (var unitName in sumoCode.GroupNames)
            {
                // Checked once per unit, so a cancel takes effect before the next unit starts.
                if (plant.IsXmlGenerationCanceled)
                    return 0;
                var codelines = sumoCode.GetRange(unitName);

                try
                {
                    tableNames.Clear();

                    //---------------------- Separate code lines by table/block ------------------------//

                    //create a dictionary of codelines to every table name
                    foreach (var cl in codelines)
                    {
                        // Lines carrying the overwritten marker are dropped before any grouping.
                        if (!string.IsNullOrEmpty(cl.GetProperty(Translation.OverwrittenParam)))
                            continue;

                        // Table key is $name, or $ns when $name is null or empty.
                        var codeLineTableName = cl.GetProperty("$name");
                        if (string.IsNullOrEmpty(codeLineTableName))
                            codeLineTableName = cl.GetProperty("$ns");

                        // The name is recorded only on its first occurrence, which keeps tables in
                        // input order.
                        if (!codeLinesByTableName.ContainsKey(codeLineTableName))
                            tableNames.Add(codeLineTableName);

                        add_table_codeline(codeLineTableName, cl);
                    }

                    //process code lines of every table
                    foreach (var tableName in tableNames)
                    {
                        var _codelines = codeLinesByTableName[tableName];

                        if (!_codelines.Any())
                            continue;

                        //grouping by $info
                        var codeLinesByInfo = new Dictionary<string, List<SumoCode>>();
                        foreach (var codeLine in _codelines)
                        {
                            // Lines without $info share the "" bucket, which receives the default
                            // LoadBlock/setvalues location.
                            var info = codeLine.GetProperty("$info") ?? "";
                            if (!codeLinesByInfo.ContainsKey(info))
                                codeLinesByInfo[info] = new List<SumoCode>();
                            codeLinesByInfo[info].Add(codeLine);
                        }

                        foreach (var info in codeLinesByInfo.Keys)
                        {
                            // Must run before convert_code_lines, which reads the codeLocs just
                            // filled for this info.
                            extract_multi_codelocations(info);
                            convert_code_lines(codeLinesByInfo[info],unitName);
                        }
                    }
                }
                catch (GUIFriendlyException ex)
                {
                    // Tags the error with the current unit and rethrows it unchanged; other
                    // exception types pass without the tag.
                    ex.Data[ExDataKey.ProcessUnit] = unitName;
                    throw;
                }
                // Cleared per unit so table buckets never mix lines of two units; one
                // ModelCodeCreateEvent is published for each finished unit.
                codeLinesByTableName.Clear();
                EventAggregator.Instance.Publish(new ModelCodeCreateEvent());

                void extract_multi_codelocations(string tableInfo)
                {
                    // Reset on every call so locations of a previous info never carry over.
                    codeLocs.Count = 0;
                    if (tableInfo.Contains("Codelocation("))
                    {
                        string block = null;
                        int length = tableInfo.Length;
                        int index = 0;
                        int sectionStartIndex = 0;
                        int blockStartIndex = tableInfo.IndexOf("Codelocation(") + "Codelocation(".Length;
                        // Walks the info text from just after "Codelocation(". Entries are
                        // "block" or "block, section", split by ';' and closed by ')'.
                        for (index = blockStartIndex; index < length; index++)
                        {
                            // Entries without a comma get section "1".
                            var section = "1";
                            char curChar = tableInfo[index];
                            if (curChar == ',')
                            {
                                // The block name is the text before the comma; the section starts
                                // just after it.
                                sectionStartIndex = index + 1;
                                block = tableInfo.Substring(blockStartIndex, index - blockStartIndex).Trim();
                            }
                            else if (curChar == ';' || curChar == ')')
                            {
                                // A nonzero start means a comma was seen, so the text since it is
                                // the section; otherwise the whole entry is the block.
                                // "Codelocation(Dynamic, 2; Event)" gives (Dynamic, "2") at ';'
                                // and (Event, "1") at ')'.
                                if (sectionStartIndex > 0)
                                {
                                    section = tableInfo.Substring(sectionStartIndex, index - sectionStartIndex).Trim();
                                    sectionStartIndex = 0;
                                }
                                else
                                {
                                    block = tableInfo.Substring(blockStartIndex, index - blockStartIndex).Trim();
                                }
                                if (block != null)
                                {
                                    codeLocs.Blocks[codeLocs.Count] = block;
                                    codeLocs.Sections[codeLocs.Count] = section;
                                    codeLocs.Count++;
                                }
                                // The next entry begins after the separator.
                                blockStartIndex = index + 1;
                                block = null;
                            }
                        }
                    }
                    else
                    {
                        // Without a Codelocation clause the lines go to LoadBlock, section
                        // setvalues.
                        codeLocs.Blocks[codeLocs.Count] = "LoadBlock";
                        codeLocs.Sections[codeLocs.Count] = "setvalues";
                        codeLocs.Count++;
                    }
                }

                void add_table_codeline(string key,SumoCode codeLine)
                {
                    if (!codeLinesByTableName.ContainsKey(key)) 
                        codeLinesByTableName[key] = new List<SumoCode>();

                    codeLinesByTableName[key].Add(codeLine);
                }

                void convert_code_lines(List<SumoCode> codeLines, string puName_)
                {
                    // Only the first line's $type chooses the converter for the whole bucket;
                    // process_default then checks each line's own $type.
                    string type = codeLines[0].GetProperty("$type");
                    for (int loc = 0; loc < codeLocs.Count; loc++)
                    {
                        // Added once per location, so lines emitted to two locations count twice.
                        codeLineCount = codeLineCount + codeLines.Count;
                        string block = codeLocs.Blocks[loc];
                        string section = codeLocs.Sections[loc];
                        switch (type)
                        {
                            case "Array":
                                foreach (var cl in codeLines)
                                {
                                    // Each array line gets its section decorated per line (pipe or
                                    // unit for Equilibrium, namespace prefix for Event).
                                    var _section = decorate_section(cl, block, section);
                                    container.Add(cl.ToArrayModelCode(block, _section));
                                }
                                break;

                            case "Partial if block":
                                // Built as an ordinary if block first, which already hands it to
                                // the container, then its branches are rearranged in place.
                                var partialIfBlock = process_ifblock(codeLines, block, section);
                                merge_partial_ifblocks(partialIfBlock);
                                break;

                            case "if block":
                                process_ifblock(codeLines, block, section);
                                break;

                            case "C++ Code":
                                process_cpp_code(codeLines, block, section);
                                break;

                            case "Unsorted":
                                // Each line is converted as a plain line and the results are
                                // wrapped in one block at this location marked SortingMode.NoSort
                                // instead of being added one by one.
                                var unsortedModelcodes = new List<ISortableModelCode>();
                                foreach (var cl in codeLines)
                                {
                                    var modelcode = create_one_modelcode(cl, block, section);
                                    unsortedModelcodes.Add(modelcode);
                                }
                                var unsortedBlock = new ModelCodeBlock(unsortedModelcodes, null, new EmptyParent(null))
                                {
                                    CodeLocation = new CodeLocation(block, section),
                                    SortingMode = SortingMode.NoSort
                                };
                                container.Add(unsortedBlock);
                                break;

                            case "SolverConfiguration":
                                foreach (var cl in codeLines)
                                {
                                    // The model code uses the undecorated section, while the
                                    // algebraic loop configuration gets the decorated one
                                    // (symbol-based or from a Section rule part). Dimensions are
                                    // registered here too, but IsParamRole is not set, unlike in
                                    // create_one_modelcode.
                                    var converted_modelcode = cl.ToModelCode(block, section);
                                    container.Add(converted_modelcode);
                                    add_dimension(cl);
                                    var _section = decorate_section(cl, block, section);
                                    container.AddAlgebraicLoopConfig(converted_modelcode, new AlgebraicLoopConfiguration.ConfigurationData()
                                    {
                                        SectionName = _section,
                                        Target = cl.GetAlgebraicLoopTarget(),
                                        Value = cl.GetProperty("Value"),
                                        Minimum = cl.GetProperty("Minimum"),
                                        Maximum = cl.GetProperty("Maximum"),
                                    });
                                }
                                break;

                            default:
                                process_default(codeLines, block, section);
                                break;
                        }
                    }
                }

                void process_default(List<SumoCode> codeLines, string block, string section)
                {
                    foreach (var cl in codeLines)
                    {
                        // Each line's own type is checked here, not only the bucket's.
                        var clType = cl.GetProperty("$type");
                        if (clType == "Newton-Raphson")
                        {
                            // Newton-Raphson lines are accepted only in the Equilibrium block;
                            // anywhere else they raise an error carrying the type in Data.
                            if (block == "Equilibrium")
                            {
                                // Stays null when no ZeroTime section "1" exists, in which case no
                                // match is looked for.
                                List<ISortableModelCode> zeroTimeBlocks = null;
                                Dictionary<string, List<ISortableModelCode>> possibleZeroTimeBlocks;
                                if (container.ModelCodeCont.TryGetValue("ZeroTime", out possibleZeroTimeBlocks))
                                {
                                    possibleZeroTimeBlocks.TryGetValue("1", out zeroTimeBlocks);
                                }

                                // The line is converted at ZeroTime/1, not at its own Equilibrium
                                // location.
                                var nrLhsCode = cl.ToModelCode("ZeroTime", "1");
                                var symbol = nrLhsCode.GetLHSsymbol();
                                if (!string.IsNullOrEmpty(symbol))
                                {
                                    var matchingModelCode = zeroTimeBlocks != null
                                        ? zeroTimeBlocks.FirstOrDefault(pn => pn.GetLHSsymbol() == symbol)
                                        : null;
                                    // A ZeroTime code assigning the same LHS symbol gives its C++
                                    // right-hand side to the new code and is then removed from the
                                    // ZeroTime list. A single ModelCode takes it directly; for a
                                    // block result with $[] set, the first codes of the two blocks
                                    // exchange it.
                                    if (matchingModelCode != null)
                                    {
                                        if (nrLhsCode is ModelCode)
                                        {
                                            ((ModelCode)nrLhsCode).RightHandSide = new RightHandSide(((ModelCode)matchingModelCode).RightHandSide.CPPRightHandSide);
                                        }
                                        else if (!string.IsNullOrEmpty(cl.GetProperty("$[]")))
                                        {
                                            var firstCodeInNR_LHS_modelcodeblock = (ModelCode)((ModelCodeBlock)nrLhsCode).ModelCodes.First();
                                            var firstCodeIn_ZeroTime_modelcodeblock = (ModelCode)((ModelCodeBlock)matchingModelCode).ModelCodes.First();

                                            firstCodeInNR_LHS_modelcodeblock.RightHandSide = new RightHandSide(firstCodeIn_ZeroTime_modelcodeblock.RightHandSide.CPPRightHandSide);
                                        }
                                        zeroTimeBlocks.Remove(matchingModelCode);
                                    }
                                }

                                container.Add(nrLhsCode);
                                // The solver configuration section comes from the line's $ns, e.g.
                                // "A__B__C__" gives "C".
                                section = extract_Equ_section(cl);
                                container.AddToSolverConfiguration(block, section, nrLhsCode, cl.GetAlgebraicLoopTarget());

                            }
                            else
                            {
                                throw new GUIFriendlyException("Unknown table type ",
                                        "@ERROR_CALLEMEX_UNKNOWNTABLETYPE", ExceptionSource.ProcessCode)
                                    {Data = {[ExDataKey.Code] = clType}};
                            }
                        }
                        else
                        {
                            // Every other line goes through create_one_modelcode, which handles
                            // event calls, Equilibrium sections and dimensions.
                            var modelcode = create_one_modelcode(cl, block, section);
                            container.Add(modelcode);
                        }
                    }
                }

                ModelCodeBlock process_ifblock(List<SumoCode> codeLines, string block, string section)
                {
                    // Event if blocks get their section prefixed with $ns of the first line whose
                    // Rule contains "Call"; only the local copy of section changes.
                    if (block == "Event")
                    {
                        foreach (var cl in codeLines)
                        {
                            var rule = cl.GetProperty("Rule");
                            if (!string.IsNullOrEmpty(rule) && rule.Contains("Call"))
                            {
                                section = cl.GetProperty("$ns") + section;
                                break;
                            }
                        }
                    }

                    // The root keeps a null CodeSurrounder until after the loop, so the null test
                    // below treats it as a container.
                    var currentBlock = new ModelCodeBlock(new List<ISortableModelCode>(), null, new EmptyParent(null))
                    {
                        CodeLocation = new CodeLocation(block, section)
                    };
                    var rootBlock = currentBlock;
                    rootBlock.SortingMode = SortingMode.IfBlock;

                    foreach (var cl in codeLines)
                    {
                        // A line opens a branch when any property whose name contains "Operator"
                        // has a value; that name, its value and Condition build the surrounder.
                        var operatorProperty = cl.PropertyNames.FirstOrDefault(pn => pn.Contains("Operator") && !string.IsNullOrEmpty(cl.GetProperty(pn)));
                        if (operatorProperty != null)
                        {
                            var surrounder = new IfSubBlockSurrounder(operatorProperty, cl.GetProperty(operatorProperty), cl.GetProperty("Condition"));
                            var subBlock = new ModelCodeBlock(new List<ISortableModelCode>(), surrounder, new EmptyParent(cl.GetProperty("$ns")));
                            // Parent rules by level. Trace for levels 1, 2, 2, 1: the first branch
                            // goes under the root, the second is deeper and gets a new nested
                            // container inside branch one, the third has the same level and
                            // becomes its sibling in that container, and the fourth climbs back to
                            // the root.
                            if (currentBlock.CodeSurrounder == null)
                            {
                                subBlock.Parent = currentBlock;
                            }
                            else if (surrounder.Level == currentBlock.CodeSurrounder.Level)
                            {
                                subBlock.Parent = currentBlock.Parent;
                            }
                            else if (surrounder.Level > currentBlock.CodeSurrounder.Level)
                            {
                                // A deeper branch is wrapped in a new container block inside the
                                // current branch, so nested branches never sit directly in a
                                // branch.
                                var nestedBlock = new ModelCodeBlock(new List<ISortableModelCode>(), null, currentBlock)
                                {
                                    CodeLocation = new CodeLocation(block, section)
                                };
                                nestedBlock.SortingMode = SortingMode.IfBlock;
                                currentBlock.ModelCodes.Add(nestedBlock);
                                currentBlock = nestedBlock;
                                subBlock.Parent = currentBlock;
                            }
                            else
                            {
                                var ancestor = currentBlock;
                                // Each step climbs Parent.Parent, from a branch through its
                                // container to the enclosing branch. For the fourth branch in the
                                // trace above, one step reaches branch one, whose parent is the
                                // root.
                                for (int levelDiff = currentBlock.CodeSurrounder.Level - surrounder.Level; levelDiff > 0; levelDiff--)
                                {
                                    ancestor = (ModelCodeBlock)ancestor.Parent.Parent;
                                }
                                subBlock.Parent = ancestor.Parent;
                            }
                            ((ModelCodeBlock)subBlock.Parent).ModelCodes.Add(subBlock);
                            // Later statement lines go into this branch until the next operator
                            // line.
                            currentBlock = subBlock;
                        }
                        else
                        {
                            // Event calls take precedence; other lines are converted plainly into
                            // the innermost open branch, or into the root before any branch.
                            var modelCode = to_event_call(cl, block, section);
                            if (modelCode == null)
                                modelCode = cl.ToModelCode(block, section);
                            currentBlock.ModelCodes.Add(modelCode);
                        }
                    }

                    // Set only now, after the null checks of the loop are done.
                    rootBlock.CodeSurrounder = new IfBlockSurrounder();
                    rootBlock.UserInfo = codeLines.FirstOrDefault();
                    container.Add(rootBlock);
                    return rootBlock;
                }

                // Folds the top-level branches of several partial if blocks into one chain. "if A:
                // x; else: z" plus "if B: y; else: z" becomes if A, else if B, else z.
                void merge_partial_ifblocks(ModelCodeBlock partials_)
                {
                    ISortableModelCode ifBranch = null;
                    ISortableModelCode elseBranch = null;
                    var elseIfBranches = new List<ISortableModelCode>();
                    string elseLhs = "";
                    string elseRhs = "";
                    foreach (var subBlock in partials_.ModelCodes.OfType<ModelCodeBlock>())
                    {
                        var surrounder = subBlock.CodeSurrounder as IfSubBlockSurrounder;
                        // The first branch stays the if branch whatever its keyword.
                        if (ifBranch == null)
                        {
                            ifBranch = subBlock;
                        }
                        else if (surrounder.KeyWord == "if")
                        {
                            // Later "if" branches are renamed in place to continue the chain.
                            surrounder.KeyWord = "else if";
                            elseIfBranches.Add(subBlock);
                        }
                        else
                        {
                            // Any other later branch counts as an else; the first one is kept and
                            // its LHS names and RHS strings are concatenated as a fingerprint.
                            if (elseBranch == null)
                            {
                                elseBranch = subBlock;
                                foreach (var mc in subBlock.ModelCodes.OfType<ModelCode>())
                                {
                                    elseLhs += mc.LeftHandSide.TypedId.CPPVariableName;
                                    elseRhs += mc.RightHandSide.RightHandSideString;
                                }
                                continue;
                            }

                            string lhs = "";
                            string rhs = "";
                            foreach (var mc in subBlock.ModelCodes.OfType<ModelCode>())
                            {
                                lhs += mc.LeftHandSide.TypedId.CPPVariableName;
                                rhs += mc.RightHandSide.RightHandSideString;
                            }
                            // Each further else must match the fingerprint exactly, or translation
                            // stops.
                            if (elseLhs != lhs || elseRhs != rhs)
                            {
                                throw new GUIFriendlyException("Partial if blocks should have the same else branches.",
                                    "@ERROR_CALLEMEX_UNKNOWNTABLETYPE", ExceptionSource.ProcessCode);
                            }
                        }
                    }

                    // Rebuilt in the order if, else ifs in encounter order, else; duplicate else
                    // branches are dropped.
                    partials_.ModelCodes.Clear();
                    partials_.ModelCodes.Add(ifBranch);
                    foreach (var branch in elseIfBranches)
                    {
                        partials_.ModelCodes.Add(branch);
                    }
                    partials_.ModelCodes.Add(elseBranch);
                }

                // Joins the Expression of every line into one C++ code item at this location and
                // declares its inputs and outputs.
                void process_cpp_code(List<SumoCode> codeLines, string block, string section)
                {
                    var cppCode = new CppCode();
                    cppCode.CodeLocation = new CodeLocation(block, section);
                    string nameSpace = "";
                    // The builder comes from a cache and is returned by GetStringAndRelease, so it
                    // must not be used after that call.
                    var codeBuilder = SumoStringBuilderCache.Acquire(16);
                    foreach (var cl in codeLines)
                    {
                        codeBuilder.AppendLine(cl.GetProperty("Expression"));
                        var inputs = cl.GetProperty("Inputs");
                        if (!string.IsNullOrEmpty(inputs))
                        {
                            var rule = new Rule(cl.GetProperty("Rule"));
                            var role = cl.GetVariableRole();
                            // Falls back to a role derived from the block when the line defines
                            // none.
                            if (role == VariableRole.Undefined)
                                role = SumoCodeExtension.GetVariableRoleByBlock(block);
                            nameSpace = cl.GetProperty("$ns");
                            cppCode.AddInput(new TypedIdentifier(inputs, rule.Parts.ToList(), new EmptyParent(nameSpace), role, cl.GetProperty("Unit")));
                        }

                        var outputs = cl.GetProperty("Outputs");
                        if (!string.IsNullOrEmpty(outputs))
                        {
                            var rule = new Rule(cl.GetProperty("Rule"));
                            var role = cl.GetVariableRole();
                            if (role == VariableRole.Undefined)
                                role = SumoCodeExtension.GetVariableRoleByBlock(block);
                            nameSpace = cl.GetProperty("$ns");
                            cppCode.AddOutput(new TypedIdentifier(outputs, rule.Parts.ToList(), new EmptyParent(nameSpace), role, cl.GetProperty("Unit")));
                        }
                    }

                    var code = SumoStringBuilderCache.GetStringAndRelease(codeBuilder);
                    // nameSpace holds the $ns of the last line with inputs or outputs; if there is
                    // none, the placeholder is replaced by "".
                    code = code.Replace("NAMESPACE__", nameSpace);
                    cppCode.Code = code;
                    container.Add(cppCode);
                }

                ISortableModelCode create_one_modelcode(SumoCode cl, string block_, string section_)
                {
                    // Event calls receive the decorated section.
                    section_ = decorate_section(cl, block_, section_);
                    var modelCode = to_event_call(cl, block_, section_);
                    if (modelCode == null)
                    {
                        if (block_ == "Equilibrium")
                        {
                            // For non-event Equilibrium lines, the section derived from $ns
                            // replaces the pipe or unit name set by decorate_section.
                            section_ = extract_Equ_section(cl);
                        }
                        modelCode = cl.ToModelCode(block_, section_);
                    }

                    // Lines with role "dim" are registered as dimensions and their ModelCode is
                    // marked as a parameter.
                    if (add_dimension(cl))
                    {
                        if (modelCode is ModelCode paramModelCode)
                            paramModelCode.IsParamRole = true;
                    }

                    return modelCode;
                }

                bool add_dimension(SumoCode cl)
                {
                    // Uses Default as the dimension expression, or Expression when Default is
                    // empty; returns whether a dimension was added.
                    if (cl.GetProperty("$role") == "dim")
                    {
                        var dimExpression = cl.GetProperty("Default");
                        if (string.IsNullOrEmpty(dimExpression))
                            dimExpression = cl.GetProperty("Expression");
                        container.IntegratedModel.AddDimension(cl.GetProperty("Symbol"), dimExpression);
                        return true;
                    }
                    return false;
                }

                string extract_Equ_section(SumoCode cl)
                {
                    // Takes the text after the second "__" and drops the last two characters.
                    // "A__B__" gives "1"; "A__B__C__" gives Substring(6, 9 - 4 - 4) = "C".
                    string Namespace = cl.GetProperty("$ns");
                    int ns_substr_len = "__".Length;
                    int first_sep_index = Namespace.IndexOf("__");
                    int sec_sep_index = Namespace.IndexOf("__", first_sep_index + ns_substr_len);
                    if (Namespace.Length == sec_sep_index + ns_substr_len)
                        return "1";
                    else
                        return Namespace.Substring(sec_sep_index + ns_substr_len, Namespace.Length - sec_sep_index - 2 * ns_substr_len);
                }

                string decorate_section(SumoCode cl, string block_, string section_)
                {
                    // Equilibrium sections become the pipe name, or the unit name when no pipe is
                    // set; the SolverConfiguration check below still applies.
                    if (block_ == "Equilibrium")
                    {
                        var puName = cl.GetProperty("$pu");
                        var pipeName = cl.GetProperty("$pipe");

                        section_ = string.IsNullOrEmpty(pipeName) ? puName : pipeName;
                    }
                    else if (block_ == "Event")
                    {
                        // Event sections return at once, prefixed with the plantwide namespace, or
                        // $ns when that is empty.
                        var uniqueEventNS = cl.GetProperty(ProcessCodeTranslator.Constants.Translation.PlantwideNamespace);

                        if (!string.IsNullOrEmpty(uniqueEventNS))
                            return uniqueEventNS + section_;
                        else
                            return cl.GetProperty("$ns") + section_;
                    }

                    // Solver configuration lines are keyed by their symbol without array notation,
                    // unless a Rule part starting with "Section" gives $ns plus that part's
                    // argument.
                    if (cl.GetProperty("$type") == "SolverConfiguration")
                    {
                        section_ = cl.GetProperty("Symbol").Trim(ProcessCodeLexer.Constants.Expansion.ArrayNotationChars);
                        var ruleString = cl.GetProperty("Rule");
                        if (!string.IsNullOrEmpty(ruleString))
                        {
                            var rule = new Rule(ruleString);
                            var sectionRule = rule.Parts.FirstOrDefault(p => p.StartsWith("Section"));
                            if (!string.IsNullOrEmpty(sectionRule))
                            {
                                section_ = cl.GetProperty("$ns") + SourceCodeExtension.RegexArg.Match(sectionRule).Value;
                            }
                        }
                    }
                    return section_;
                }

                // Returns null when the rule has neither "Call" nor "StateEvent", and callers then
                // fall back to plain conversion; "Call" is tested first.
                ISortableModelCode to_event_call(SumoCode codeLine_, string block_, string section_)
                {
                    ISortableModelCode modelCode = null;
                    string rule = codeLine_.GetProperty("Rule");
                    if (!string.IsNullOrEmpty(rule))
                    {
                        if (rule.Contains("Call"))
                        {
                            modelCode = EventCall.ToModelCode(
                                codeLine_.GetProperty("Symbol"),
                                codeLine_.GetProperty("Expression"),
                                block_, section_);
                        }
                        else if (rule.Contains("StateEvent"))
                        {
                            var modelcode =
                                stateEventCall.ToModelCode(
                                    codeLine_.GetProperty("Symbol"),
                                    codeLine_.GetProperty("Expression"),
                                    rule,
                                    block_, section_);
                            // Remembered so that it can be moved to the StateEvent block after
                            // every unit is done.
                            stateEventFunctions.Add(modelcode);
                            modelCode = modelcode;
                        }
                    }
                    return modelCode;
                }
            }

            // Every state-event call is moved to block StateEvent, section "1", whatever location
            // it was created with.
            foreach (var stateEvent in stateEventFunctions)
            {
                stateEvent.CodeLocation.Block = "StateEvent";
                stateEvent.CodeLocation.Section = "1";
                container.Add(stateEvent);
            }

            return codeLineCount;
        }

        /// <summary>
        /// Fixed-size buffer of parallel block and section arrays; only the first Count entries are
        /// valid.
        /// </summary>
        private struct CodeLocations
        {
            public string[] Blocks;
            public string[] Sections;
            public int Count;
        }
    }

    /// <summary>
    /// Namespace provider with no container model or process unit, used as the parent of generated
    /// blocks and identifiers.
    /// </summary>
    internal class EmptyParent : SumoModelTranslator.Interfaces.INamespaceProvider
    {
        private readonly string nameSpace;

        public EmptyParent(string nameSpace)
        {
            // Null or empty input falls back to "Sumo__".
            this.nameSpace = string.IsNullOrEmpty(nameSpace) ? "Sumo__" : nameSpace;
        }

        public SumoModelTranslator.Interfaces.INamespaceProvider Parent { get; set; }


        public string GetNamespace()
        {
            return nameSpace;
        }

        /// <summary>
        /// No containing model or unit; both lookups return null.
        /// </summary>
        public SumoModelTranslator.IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public SumoModelTranslator.ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the model code for a line whose rule contains "Call": a call to a function named from
    /// the symbol, wrapped around an assignment.
    /// </summary>
    internal static class EventCall
    {
        internal static SumoModelTranslator.Interfaces.ISortableModelCode ToModelCode(string symbol,
            string expression, string block, string section)
        {
            // Expressions ending with "__Now" give an empty right side and so a call with no
            // argument; symbol "X" with "t__Now" yields call_Event_X().
            string rhsExpression = expression.EndsWith("__Now") ? "" : expression;
            var assignmentBlock = new AssignmentBlock()
            {
                CodeLocation = new CodeLocation(block, section),
                Parent = new EmptyParent(null)
            };

            // Both sides get the zero-index correction before the assignment is built.
            string lhsString = ForLoopSurrounder.ZeroIndexCorrection(symbol);
            string rhsString = ForLoopSurrounder.ZeroIndexCorrection(rhsExpression);

            var assignmentSyntaxToken = new SimpleAssignment(lhsString, rhsString) { Parent = assignmentBlock};

            var functionName = $"call_Event_{symbol}";

            // The call shares the assignment block's CodeLocation, so both report the same block
            // and section.
            return new FunctionCall(assignmentSyntaxToken, functionName,
                    string.IsNullOrEmpty(rhsString) ? new string[0] : new[] { rhsString })
                {CodeLocation = assignmentBlock.CodeLocation};
        }
    }
}
