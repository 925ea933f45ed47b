/*
 * Naming constants and patterns used when generating C++ identifiers. Composed values are fixed at
 * compile time: DefaultNamespace is "Sumo__" and ConstantNamespace is "Sumo__Constant__".
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProcessCodeTranslator.Constants
{
    public class Decoration
    {
        public const string PortIn = "in";
        public const string PortOut = "out";
        public const string FunctionName = "FnName";
        public const string PureFunction = "Pure";
        public const string CppSeparator = "__";
        public const string NamespaceSeparator = "..";
        public const string SumoName = "Sumo";
        public const string DefaultNamespace = SumoName+CppSeparator;
        public const string ConstantNamespace = DefaultNamespace + "Constant" + CppSeparator;
        public const string Parent = "Parent";
        public const string Root = "Root";
        public const string CppNamespace = "NAMESPACE__";
        public const string NamespaceProperty = "$ns";
        public const string ProcessUnitProperty = "$pu";
        public const string PipeNameProperty = "$pipe";

        /// <summary>
        /// Matches a dot that is not followed by a digit, so the dot in "a.b" matches but the one
        /// in "1.5" does not.
        /// </summary>
        public static Regex RegexPostProcess = new Regex(@"\.(?!\d)", RegexOptions.Compiled);

        /// <summary>
        /// Group 2 captures the range text that follows "Expression" or "Default" and whitespace.
        /// </summary>
        public static Regex RegexArrayExpression = new Regex(@"((?:Expression|Default)\s+)(.+)", RegexOptions.Compiled);

        /// <summary>
        /// Matches each identifier-like token; SumoCodeExtension replaces these in array bounds.
        /// </summary>
        public static Regex RegexArraySizeVariable = new Regex(@"[a-zA-Z]\w*", RegexOptions.Compiled);

        public static HashSet<string> RunningIndexers = new HashSet<string>{"i", "j" };
    }
}
