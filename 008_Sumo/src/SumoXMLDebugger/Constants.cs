/*
 * Groups string constants for variable naming and for XML element and attribute names. Because
 * they are const, their values are compiled into every place that uses them.
 */
namespace SumoXMLDebugger
{
    static class Constants
    {
        /// <summary>
        /// Namespace delimiter for variable names, made of two underscore characters.
        /// </summary>
        public const string VAR_NameSpaceDelimiter = "__";
        public const string VAR_NoNameSpace = "?";
        public const string VAR_SystemParameter = "SystemParameter";
        public const string VAR_AlgebraicLoop = "AlgebraicLoop";

        /// <summary>
        /// XML names are lowercase except dependsOn, so matching must respect that case.
        /// </summary>
        public const string XML_Model = "model";
        public const string XML_VariableDefinitions = "variabledefinitions";
        public const string XML_CodeBlocks = "codeblocks";

        public const string XML_SystemParameter = "systemparameter";
        public const string XML_Variable = "variable";
        public const string XML_Alias = "alias";
        public const string XML_Block = "block";
        public const string XML_Section = "blocksection";

        /// <summary>
        /// Several constant names differ from their values: XML_VarName is cname, XML_SumoType is
        /// role, and XML_DefaultValue is value. Search by value when matching the XML.
        /// </summary>
        public const string XML_VarName = "cname";
        public const string XML_SumoType = "role";
        public const string XML_DataType = "datatype";
        public const string XML_DefaultValue = "value";

        public const string XML_DependsOn = "dependsOn";
        /// <summary>
        /// Block and section identifiers use different keys: name for blocks and id for sections.
        /// </summary>
        public const string XML_BlockName = "name";
        public const string XML_SectionName = "id";
        public const string XML_Code = "code";
        public const string XML_Input = "input";
        public const string XML_Output = "output";

        public const string XML_Solver = "solver";
        public const string XML_SetValues = "setvalues";
    }
}
