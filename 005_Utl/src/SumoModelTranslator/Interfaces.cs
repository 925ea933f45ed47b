using System.Collections.Generic;
using System.Text;

namespace SumoModelTranslator.Interfaces
{
    /// <summary>
    /// Gives the C++ namespace ("Sumo__Plant__R1__") the symbols of a piece of model code live in.
    /// </summary>
    public interface INamespaceProvider
    {
        INamespaceProvider Parent { get; set; }

        string GetNamespace();

        IntegratedModel GetContainerIntegratedModel();

        ProcessUnit GetContainerProcessUnit();
    }

    /// <summary>
    /// Writes C++ text around a statement: a for loop, an if branch, or markers.
    /// </summary>
    public interface ICodeSurrounder : INamespaceProvider
    {
        int Level { get; }

        IList<LoopExpression> LoopExpressions { get; }

        bool CreateLoopExpressions();

        void Surround(ISortableModelCode modelCode, ref StringBuilder cppCode);

        string Indent();

        string IndentBody();
    }

    /// <summary>
    /// A surrounder whose condition reads variables, so the code it surrounds depends on them.
    /// </summary>
    public interface IConditional
    {
        IList<Identifier> ConditionIds { get; }
    }

    /// <summary>
    /// One unit of model code the sorter orders within its code location: it assigns the
    /// left-hand identifiers and reads the right-hand ones.
    /// </summary>
    public interface ISortableModelCode
    {
        string GetLHSsymbol();

        IList<TypedIdentifier> GetLHSIdentifiers();

        IList<Identifier> GetRHSIdentifiers();

        void ToCPPString(ref StringBuilder strBuilder);

        void NormalizeCode();

        bool IsExtendable { get; }

        bool IsCodeNestingExpression { get; }

        CodeLocation CodeLocation { get; set; }

        CodeLocation GetCodeLocation();

        IList<TypedIdentifier> GetLoopBreakers();

        bool CanBeLoopbreaker { get; }

        void ReplaceRightHandSideEquationVariable(string from, string to);
    }
}
