/*
 * Turns process-code statements into C++ text and tells a sorter what each statement assigns and
 * reads. A ModelCode is one assignment: its left side is a TypedIdentifier named through a
 * namespace provider, and its right side is kept both as written and in C++ form, along with the
 * names it reads. A ModelCodeBlock groups codes, skips null entries, and acts as a namespace
 * provider by asking its Parent. Both classes hand their output to their code surrounder first. A
 * surrounding flag makes a call back to ToCPPString during Surround write the plain code instead
 * of surrounding it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ProcessCodeReader;
using ProcessCodeTranslator.Constants;
using SumoModelTranslator.Interfaces;

namespace SumoModelTranslator
{
    /// <summary>
    /// One C++ for loop over a 1-based index: "for (int i = 1; i &lt;= N; i += 1) {".
    /// </summary>
    public class LoopExpression
    {
        public LoopExpression(string indexer, string from, string to)
        {
            Indexer = indexer;
            From = from;
            To = to;
        }

        public string Indexer { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        /// <summary>
        /// The step with its sign, "+1" unless a Step rule gives another.
        /// </summary>
        public string Step { get; set; } = "+1";

        public string Dimension { get; set; }

        public string CreateHeader()
        {
            // A leading minus flips the test, and TrimStart drops only a '+'. For example, i from
            // 1 to N with Step "+1" gives "for (int i = 1; i <= N; i += 1) {", and Step "-2" gives
            // "i >= N; i += -2".
            var down = Step.StartsWith("-");
            return $"for (int {Indexer} = {From}; {Indexer} {(down ? ">=" : "<=")} {To}; {Indexer} += {Step.TrimStart('+')}) {{\n";
        }

        public string CreateTail() => "}\n";
    }

    /// <summary>
    /// The right-hand side of a statement as written and as C++, with the names it reads.
    /// </summary>
    public class RightHandSide
    {
        /// <summary>
        /// The lookbehind rejects names that follow a word character or a dot, so the "e5" in "1e5"
        /// is not taken as a name. Function names such as "exp" in "exp(x)" match just as "x" does.
        /// </summary>
        private static readonly Regex RegexIdentifier = new Regex(@"(?<![\w.])[A-Za-z_]\w*", RegexOptions.Compiled);

        public RightHandSide(string rightHandSide)
        {
            RightHandSideString = rightHandSide ?? "";
            // Null becomes "", so a missing right-hand side yields empty text and no identifiers.
            CPPRightHandSide = Decoration.RegexPostProcess.Replace(RightHandSideString.Replace(Decoration.NamespaceSeparator, Decoration.CppSeparator), Decoration.CppSeparator);
            // Identifiers are taken from the C++ form, so they compare directly with the C++ names
            // that left-hand sides are given.
            CPPIdentifiers = RegexIdentifier.Matches(CPPRightHandSide).Cast<Match>().Select(m => new Identifier(m.Value)).ToList();
        }

        public string RightHandSideString { get; }

        public string CPPRightHandSide { get; }

        public IList<Identifier> CPPIdentifiers { get; }
    }

    /// <summary>
    /// The assigned variable of a statement and the loop that surrounds it, if any.
    /// </summary>
    public class LeftHandSide
    {
        public LeftHandSide(string symbol, ICodeSurrounder codeSurrounder, IList<string> rules, INamespaceProvider nameSpace, VariableRole role, string unit)
        {
            CodeSurrounder = codeSurrounder;
            // The C++ name is computed here from nameSpace; assigning NamespaceProvider later
            // recomputes it.
            TypedId = new TypedIdentifier(symbol, rules, nameSpace, role, unit);
        }

        public TypedIdentifier TypedId { get; }

        public ICodeSurrounder CodeSurrounder { get; set; }

        public INamespaceProvider NamespaceProvider
        {
            get => TypedId.NamespaceProvider;
            set => TypedId.NamespaceProvider = value;
        }
    }

    /// <summary>
    /// One assignment "lhs = rhs;". When its left-hand side has a surrounder, the surrounder
    /// writes it (inside a for loop).
    /// </summary>
    public class ModelCode : ISortableModelCode
    {
        /// <summary>
        /// Set only while Surround runs, so a call back from the surrounder writes the bare
        /// assignment instead of recursing.
        /// </summary>
        private bool surrounding;

        public ModelCode(LeftHandSide leftHandSide, string rightHandSide, string indexer, string block, string section, INamespaceProvider parent)
        {
            LeftHandSide = leftHandSide;
            RightHandSide = new RightHandSide(rightHandSide);
            Indexer = indexer;
            CodeLocation = new CodeLocation(block, section);
            Parent = parent;
        }

        /// <summary>
        /// The same assignment with another right-hand side.
        /// </summary>
        public ModelCode(ModelCode source, string rightHandSide)
            : this(source.LeftHandSide, rightHandSide, source.Indexer, source.CodeLocation.Block, source.CodeLocation.Section, source.Parent)
        {
            // The chained constructor passes source.LeftHandSide and source.Parent by reference,
            // so both codes share one TypedIdentifier; renaming its namespace renames both.
            PUname = source.PUname;
            UserInfo = source.UserInfo;
            IsParamRole = source.IsParamRole;
        }

        public LeftHandSide LeftHandSide { get; }

        public RightHandSide RightHandSide { get; set; }

        public string Indexer { get; }

        public INamespaceProvider Parent { get; set; }

        public string PUname { get; set; }

        public SumoCode UserInfo { get; set; }

        public bool IsParamRole { get; set; }

        public CodeLocation CodeLocation { get; set; }

        /// <summary>
        /// CPPSymbol keeps the array index, so a symbol "X[i]" is written as "&lt;namespace&gt;X[i]
        /// = rhs;".
        /// </summary>
        public string GetCPPString() => $"{LeftHandSide.TypedId.CPPSymbol} = {RightHandSide.CPPRightHandSide};\n";

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            var surrounder = LeftHandSide.CodeSurrounder;
            // Whether a for loop or a branch goes around the assignment is left entirely to the
            // surrounder.
            if (surrounder != null && !surrounding)
            {
                surrounding = true;
                surrounder.Surround(this, ref strBuilder);
                surrounding = false;
                return;
            }
            strBuilder.Append(GetCPPString());
        }

        public override string ToString() => GetCPPString();

        /// <summary>
        /// The name without its index, so "X[i]" and "X[j]" give the same sorter key.
        /// </summary>
        public string GetLHSsymbol() => LeftHandSide.TypedId.CPPVariableName;

        public IList<TypedIdentifier> GetLHSIdentifiers() => new List<TypedIdentifier> { LeftHandSide.TypedId };

        public IList<Identifier> GetRHSIdentifiers() => RightHandSide.CPPIdentifiers;

        public void NormalizeCode()
        {
        }

        public bool IsExtendable => false;

        public bool IsCodeNestingExpression => false;

        public CodeLocation GetCodeLocation() => CodeLocation;

        public IList<TypedIdentifier> GetLoopBreakers() => null;

        public bool CanBeLoopbreaker => false;

        public void ReplaceRightHandSideEquationVariable(string from, string to)
        {
            // Rebuilding RightHandSide refreshes the C++ text and the names read. Whole names
            // only: replacing "k" with "k2" in "k*kk+a.k" gives "k2*kk+a.k".
            RightHandSide = new RightHandSide(Regex.Replace(RightHandSide.RightHandSideString, $@"(?<![\w.]){Regex.Escape(from)}(?!\w)", to));
        }
    }

    /// <summary>
    /// Model code kept together: a looped statement, an array, an unsorted table or an if block
    /// with its branches. The sorter moves it as one piece.
    /// </summary>
    public class ModelCodeBlock : ISortableModelCode, INamespaceProvider
    {
        /// <summary>
        /// Same role as in ModelCode: it stops the surrounder's call back from surrounding the
        /// block twice.
        /// </summary>
        private bool surrounding;

        public ModelCodeBlock(List<ISortableModelCode> modelCodes, ICodeSurrounder codeSurrounder, INamespaceProvider parent)
        {
            ModelCodes = modelCodes;
            CodeSurrounder = codeSurrounder;
            Parent = parent;
        }

        public List<ISortableModelCode> ModelCodes { get; }

        public ICodeSurrounder CodeSurrounder { get; set; }

        public INamespaceProvider Parent { get; set; }

        public CodeLocation CodeLocation { get; set; }

        public bool CanBeLoopbreaker { get; set; }

        public bool IsParamRole { get; set; }

        public string ArrayIndexer { get; set; }

        public SortingMode SortingMode { get; set; }

        public SumoCode UserInfo { get; set; }

        /// <summary>
        /// Branches left empty (an if block without else) are null and skipped.
        /// </summary>
        private IEnumerable<ISortableModelCode> Codes => ModelCodes.Where(c => c != null);

        /// <summary>
        /// Without a parent the namespace is "", so names get no namespace prefix.
        /// </summary>
        public string GetNamespace() => Parent?.GetNamespace() ?? "";

        public IntegratedModel GetContainerIntegratedModel() => Parent?.GetContainerIntegratedModel();

        public ProcessUnit GetContainerProcessUnit() => Parent?.GetContainerProcessUnit();

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            // With a surrounder, the surrounder alone decides how the inner codes are written.
            if (CodeSurrounder != null && !surrounding)
            {
                surrounding = true;
                CodeSurrounder.Surround(this, ref strBuilder);
                surrounding = false;
                return;
            }
            foreach (var code in Codes)
                code.ToCPPString(ref strBuilder);
        }

        /// <summary>
        /// The key is the first non-null code's left-hand symbol, or "" when all entries are null.
        /// </summary>
        public string GetLHSsymbol() => Codes.Select(c => c.GetLHSsymbol()).FirstOrDefault() ?? "";

        public IList<TypedIdentifier> GetLHSIdentifiers() => Codes.SelectMany(c => c.GetLHSIdentifiers()).ToList();

        /// <summary>
        /// What the codes read, and what the conditions of the if branches read.
        /// </summary>
        public IList<Identifier> GetRHSIdentifiers()
        {
            var ids = Codes.SelectMany(c => c.GetRHSIdentifiers());
            // The condition's names count as reads, so the sorter places the whole if block after
            // the code that assigns them.
            if (CodeSurrounder is IConditional conditional && conditional.ConditionIds != null)
                ids = ids.Concat(conditional.ConditionIds);
            return ids.ToList();
        }

        public void NormalizeCode()
        {
            foreach (var code in Codes)
                code.NormalizeCode();
        }

        public bool IsExtendable => false;

        public bool IsCodeNestingExpression => true;

        public CodeLocation GetCodeLocation() => CodeLocation;

        /// <summary>
        /// When CanBeLoopbreaker is set, every variable the inner codes assign can break a loop;
        /// otherwise the result is null.
        /// </summary>
        public IList<TypedIdentifier> GetLoopBreakers() => CanBeLoopbreaker ? GetLHSIdentifiers() : null;

        public void ReplaceRightHandSideEquationVariable(string from, string to)
        {
            foreach (var code in Codes)
                code.ReplaceRightHandSideEquationVariable(from, to);
        }
    }
}
