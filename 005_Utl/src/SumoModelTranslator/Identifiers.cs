using System.Collections.Generic;
using System.Linq;
using ProcessCodeTranslator.Constants;
using SumoModelTranslator.Interfaces;

namespace SumoModelTranslator
{
    public enum VariableRole
    {
        Parameter,
        Derivative,
        StateVariable,
        AccumulatedStateVariable,
        AccumulatedDerivative,
        Algebraic,
        Dimension,
        SystemState,
        Constant,
        Undefined
    }

    /// <summary>
    /// How the code inside a block is ordered: Sort leaves it to the sorter; NoSort and IfBlock
    /// keep the order it was written in.
    /// </summary>
    public enum SortingMode
    {
        Sort,
        NoSort,
        IfBlock
    }

    /// <summary>
    /// A distributed array: the "sum[N]" rule and its handling (one, PlusOne, Damping).
    /// </summary>
    public struct ArrayDistributionConfig
    {
        public string SumN;
        public string Handling;
    }

    /// <summary>
    /// Where code goes in the model: a block (LoadBlock, Integrated, ...) and a section of it.
    /// </summary>
    public class CodeLocation
    {
        public CodeLocation(string block, string section)
        {
            Block = block;
            Section = section;
        }

        public string Block { get; set; }

        public string Section { get; set; }

        public override string ToString() => Block + "/" + Section;
    }

    /// <summary>
    /// A variable as code names it in C++, without array index.
    /// </summary>
    public class Identifier
    {
        public Identifier(string name)
        {
            Name = name;
        }

        public string Name { get; protected set; }
    }

    /// <summary>
    /// A declared variable: its symbol in the process code, its role and the C++ name its
    /// namespace and role give it ("Sumo__Plant__R1__param__V" for parameter V of unit R1).
    /// </summary>
    public class TypedIdentifier : Identifier
    {
        private readonly string index;

        public TypedIdentifier(string symbol, IList<string> rules, INamespaceProvider nameSpace, VariableRole role, string unit)
            : base(null)
        {
            int bracket = symbol.IndexOf('[');
            Symbol = bracket < 0 ? symbol : symbol.Substring(0, bracket);
            index = bracket < 0 ? "" : symbol.Substring(bracket);
            Rules = rules;
            Role = role;
            Unit = unit;
            NamespaceProvider = nameSpace;
        }

        public string Symbol { get; }

        public IList<string> Rules { get; }

        public VariableRole Role { get; }

        public string Unit { get; }

        public INamespaceProvider NamespaceProvider
        {
            get => nameSpace;
            set
            {
                nameSpace = value;
                Name = CppName(value?.GetNamespace() ?? "", Symbol, Role);
            }
        }
        private INamespaceProvider nameSpace;

        public string CPPVariableName => Name;

        public string ScalarCPPSymbol => Name;

        public string CPPSymbol => Name + index;

        public ArrayDistributionConfig ArrayDistribution { get; set; }

        public string SumoSymbol { get; set; }

        public string LowLimit { get; set; }

        public string HighLimit { get; set; }

        /// <summary>
        /// The array size a rule "[N]" gives, or null for a scalar.
        /// </summary>
        public string Dimension => Rules.FirstOrDefault(r => r.Length > 1 && r[0] == '[' && r[r.Length - 1] == ']')?.Trim('[', ']');

        public string DataType
        {
            get
            {
                if (Role == VariableRole.Dimension || Rules.Contains("Integer") || Rules.Contains("Dimension")) return "INT";
                if (Rules.Contains("Boolean")) return "BOOL";
                if (Rules.Contains("String")) return "STRING";
                return Dimension != null ? "REALARRAY" : "REAL";
            }
        }

        /// <summary>
        /// The C++ name of a symbol: dots become "__"; parameters live in "param__" and
        /// derivatives in "dt__" of the namespace; constants and names that already start with
        /// "Sumo__" keep no other namespace.
        /// </summary>
        public static string CppName(string nameSpace, string symbol, VariableRole role)
        {
            symbol = Decoration.RegexPostProcess.Replace(symbol.Replace(Decoration.NamespaceSeparator, Decoration.CppSeparator), Decoration.CppSeparator);
            if (symbol.StartsWith(Decoration.DefaultNamespace))
                return symbol;
            switch (role)
            {
                case VariableRole.Parameter:
                    return nameSpace + "param" + Decoration.CppSeparator + symbol;
                case VariableRole.Derivative:
                case VariableRole.AccumulatedDerivative:
                    return nameSpace + "dt" + Decoration.CppSeparator + symbol;
                case VariableRole.Constant:
                    return Decoration.ConstantNamespace + symbol;
                default:
                    return nameSpace + symbol;
            }
        }
    }
}
