/*
 * Model code that is not a plain equation: function calls, among them the arming of state events,
 * and C++ text taken as written. Each is an ISortableModelCode, so ModelCodeSorting.Sort orders it
 * by the identifiers it assigns and reads. A FunctionCall assigns nothing; a CppCode assigns its
 * outputs and reads its inputs. None of them can break a loop, so the sorter breaks a loop at one
 * of them only when no piece in that loop can. AssignmentBlock and NREntry take their parent's
 * namespace and containers; with no Parent these are an empty namespace and null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SumoModelTranslator.Interfaces;

namespace SumoModelTranslator
{
    /// <summary>
    /// The place and namespace of a call statement.
    /// </summary>
    public class AssignmentBlock : INamespaceProvider
    {
        public CodeLocation CodeLocation { get; set; }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace() => Parent?.GetNamespace() ?? "";

        public IntegratedModel GetContainerIntegratedModel() => Parent?.GetContainerIntegratedModel();

        public ProcessUnit GetContainerProcessUnit() => Parent?.GetContainerProcessUnit();
    }

    /// <summary>
    /// "symbol = expression" of an event row, before it becomes a call.
    /// </summary>
    public class SimpleAssignment
    {
        public SimpleAssignment(string leftHandSide, string rightHandSide)
        {
            LeftHandSide = leftHandSide;
            // The right-hand side is wrapped once here. FunctionCall reads its CPPIdentifiers for
            // dependencies, and StateEventFunctionCall writes its C++ text as the third argument.
            RightHandSide = new RightHandSide(rightHandSide);
        }

        public string LeftHandSide { get; }

        public RightHandSide RightHandSide { get; }

        public INamespaceProvider Parent { get; set; }
    }

    /// <summary>
    /// A call of a C++ function, "name(arguments);", reading what its assignment reads.
    /// </summary>
    public class FunctionCall : ISortableModelCode
    {
        public FunctionCall(SimpleAssignment assignment, string functionName, string[] arguments)
        {
            Assignment = assignment;
            FunctionName = functionName;
            Arguments = arguments;
        }

        public SimpleAssignment Assignment { get; }

        public string FunctionName { get; }

        public string[] Arguments { get; }

        public CodeLocation CodeLocation { get; set; }

        /// <summary>
        /// Each argument gets its own RightHandSide only to produce its C++ text. Identifiers named
        /// in the arguments are not dependencies; those come from the assignment alone, as
        /// GetRHSIdentifiers shows.
        /// </summary>
        protected virtual IEnumerable<string> CallArguments => Arguments.Select(a => new RightHandSide(a).CPPRightHandSide);

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            // Arguments are joined with ", " and the statement ends in ";\n". For example, "f"
            // with arguments x and y gives "f(x, y);\n", and no arguments give "f();\n".
            strBuilder.Append($"{FunctionName}({string.Join(", ", CallArguments)});\n");
        }

        public override string ToString() => FunctionName;

        public string GetLHSsymbol() => "";

        /// <summary>
        /// With an empty list the sorter registers a call as the assigner of nothing. No code waits
        /// for it, and it is placed after the code that assigns what its assignment reads.
        /// </summary>
        public IList<TypedIdentifier> GetLHSIdentifiers() => new List<TypedIdentifier>();

        public IList<Identifier> GetRHSIdentifiers() => Assignment.RightHandSide.CPPIdentifiers;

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
        }
    }

    /// <summary>
    /// Arms state event Id: "activateStateEvent(this, id, expression, direction, execution);".
    /// A direction or execution time not given is 0 (any, never).
    /// </summary>
    public class StateEventFunctionCall : FunctionCall
    {
        public StateEventFunctionCall(SimpleAssignment assignment, string functionName, string target, string argument, string execution)
            : base(assignment, functionName, new[] { target, argument })
        {
            Execution = execution;
        }

        public string Execution { get; }

        public string Id { get; set; }

        public string Direction { get; set; }

        /// <summary>
        /// Target and argument are passed as given, without the conversion the base applies. For
        /// example, "this" and "4" with Direction null and Execution "" give "this, 4, expr, 0, 0",
        /// where expr is the C++ text of the assignment's right-hand side.
        /// </summary>
        protected override IEnumerable<string> CallArguments => new[]
        {
            Arguments[0], Arguments[1], Assignment.RightHandSide.CPPRightHandSide,
            string.IsNullOrEmpty(Direction) ? "0" : Direction, string.IsNullOrEmpty(Execution) ? "0" : Execution
        };
    }

    /// <summary>
    /// C++ text of a "C++ Code" table, written as it is; its outputs are assigned and its inputs
    /// read.
    /// </summary>
    public class CppCode : ISortableModelCode
    {
        private readonly List<TypedIdentifier> inputs = new List<TypedIdentifier>();
        private readonly List<TypedIdentifier> outputs = new List<TypedIdentifier>();

        public string Code { get; set; }

        public CodeLocation CodeLocation { get; set; }

        public void AddInput(TypedIdentifier input) => inputs.Add(input);

        public void AddOutput(TypedIdentifier output) => outputs.Add(output);

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            strBuilder.Append(Code);
            // A newline is added only when the text lacks one, so the next statement starts on its
            // own line and a trailing newline is not doubled.
            if (!Code.EndsWith("\n"))
                strBuilder.Append('\n');
        }

        public override string ToString() => Code;

        /// <summary>
        /// The first output stands for the whole block; a block with no outputs gives "".
        /// </summary>
        public string GetLHSsymbol() => outputs.FirstOrDefault()?.CPPVariableName ?? "";

        /// <summary>
        /// The live output list is returned, so a caller that changes it changes what this block
        /// assigns. The inputs, by contrast, are returned as a new list.
        /// </summary>
        public IList<TypedIdentifier> GetLHSIdentifiers() => outputs;

        public IList<Identifier> GetRHSIdentifiers() => inputs.Cast<Identifier>().ToList();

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
        }
    }

    /// <summary>
    /// A Newton-Raphson unknown: its symbol, the target it is solved for, its start value and
    /// limits. Its code lives in the namespace of its parent.
    /// </summary>
    public class NREntry : INamespaceProvider
    {
        public NREntry(string symbol, string target, string value)
        {
            Symbol = symbol;
            Target = target;
            Value = value;
        }

        public string Symbol { get; }

        public string Target { get; }

        public string Value { get; }

        public string Minimum { get; set; }

        public string Maximum { get; set; }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace() => Parent?.GetNamespace() ?? "";

        public IntegratedModel GetContainerIntegratedModel() => Parent?.GetContainerIntegratedModel();

        public ProcessUnit GetContainerProcessUnit() => Parent?.GetContainerProcessUnit();
    }

    public static class AlgebraicLoopConfiguration
    {
        /// <summary>
        /// The solver setting of an algebraic loop variable, in the section SectionName.
        /// </summary>
        public class ConfigurationData
        {
            /// <summary>
            /// SectionName, not the code's own section, picks the section this setting is filed
            /// under. ModelCodeContainer.AddAlgebraicLoopConfig pairs it with the code's block and
            /// copies Target into the SolverEntry.
            /// </summary>
            public string SectionName { get; set; }

            public string Target { get; set; }

            public string Value { get; set; }

            public string Minimum { get; set; }

            public string Maximum { get; set; }
        }
    }
}
