using Utl;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// This class containes SumoProcessBook specific extension methods for PCT SourceCode objects.
    /// </summary>
    internal static class PCTSourceCodeExtension
    {
        //This filter will select code lines where there is a name part in the property list
        //I.e. this includes sfc, lidds, calcsheets and tables
        private static ProcessCodeReader.CodeQueryFilter _filter;

        //Create the filter once
        static PCTSourceCodeExtension()
        {
            // The filter is built once in the static constructor and shared by every GetTaggedCode
            // call, so it must not be changed afterwards.
            _filter = new ProcessCodeReader.CodeQueryFilter();
            // A null value for "$name" combined with the NotEqual comparison selects lines whose
            // name property is not null.
            _filter.SetProperty("$name", (string)null);
        }

        /// <summary>
        /// Returns the tagged code for the SourceCode object using a filter for liddses, sfc, tables and calcsheets
        /// </summary>
        /// <param name="source">The source code for which the tagged code will be returned</param>
        /// <param name="sheetName">the name of the tagging sheet - will be a table or calcsheet normallt</param>
        /// <returns>A list of CodeLines</returns>
        public static System.Collections.Generic.IList<ProcessCodeReader.SumoCode> GetTaggedCode(this ProcessCodeReader.SourceCode source, string sheetName)
        {
            // Lines are matched with NotEqual against the shared filter, so only code lines that
            // carry a "$name" property are returned.
            return ProcessCodeReader.SourceCodeExtension.GetTaggedCode<ProcessCodeReader.SumoCode>(source, sheetName, _filter, ProcessCodeReader.SourceCodeExtension.NotEqual);
        }

        /// <summary>
        /// Dynamically created code line for calculation tables
        /// </summary>
        /// <param name="symbol">Symbol name</param>
        /// <param name="tablename">Table name</param>
        /// <param name="expression">The expression</param>
        /// <param name="codeloc">The code location</param>
        /// <param name="unit">The unit</param>
        /// <param name="rule">Optional rule</param>
        /// <param name="type">Optional type</param>
        /// <returns></returns>
        public static ProcessCodeReader.SumoCode CreateSumoCode(string symbol, string tablename, string expression,
            string codeloc, string unit, string rule = null, string type = null)
        {
            // Unit, $info, $name, Expression and Symbol are always set; Rule and $type are only
            // set when they are given.
            var code = new ProcessCodeReader.SumoCode();
            code.SetProperty("Unit", unit);
            code.SetProperty("$info", codeloc);
            code.SetProperty("$name", tablename);
            code.SetProperty("Expression", expression);
            code.SetProperty("Symbol", symbol);
            // A null rule or type leaves the property out entirely instead of storing a null
            // value.
            if (rule != null) code.SetProperty("Rule", rule);
            if (type != null) code.SetProperty("$type", type);
            return code;
        }

        /// <summary>
        /// Dynamically created code line for a parameter
        /// </summary>
        /// <param name="symbol">Symbol name</param>
        /// <param name="defaultVal">Default value</param>
        /// <param name="unit">The unit</param>
        /// <param name="rule">An optional rule</param>
        /// <returns></returns>
        public static ProcessCodeReader.SumoCode CreateSumoParameter(string symbol, string defaultVal, string unit, string rule = null)
        {
            // A parameter line carries no $name or $info, so the tagged-code filter, which needs a
            // "$name", does not select it.
            var code = new ProcessCodeReader.SumoCode();
            code.SetProperty("Unit", unit);
            code.SetProperty("Default", defaultVal);
            code.SetProperty("Symbol", symbol);
            // The "$role" of "par" is what marks this line as a parameter.
            code.SetProperty("$role", "par");
            if (rule != null) code.SetProperty("Rule", rule);
            return code;
        }

        /// <summary>
        /// Dynamically created if code - only for calculation tables
        /// </summary>
        /// <param name="op">The operator</param>
        /// <param name="tablename">Name of the table</param>
        /// <param name="condition">If the condition is null the if code will be interpreted as an else if</param>
        /// <returns></returns>
        public static ProcessCodeReader.SumoCode CreateSumoIfBlock(string op, string tablename, string codeloc, string condition = null)
        {
            // The "$type" of "Partial if block" marks this as a piece of an if chain rather than a
            // whole calculation line.
            var code = new ProcessCodeReader.SumoCode();
            code.SetProperty("$type", "Partial if block");
            code.SetProperty("Operator", op);
            // Leaving Condition unset when it is null is what makes the block read as an else
            // branch.
            if (condition != null) code.SetProperty("Condition", condition);
            code.SetProperty("$info", codeloc);
            code.SetProperty("$name", tablename);
            return code;
        }
    }
}
