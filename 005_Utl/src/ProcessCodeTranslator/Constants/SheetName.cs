/*
 * Names of the workbook sheets that the translator reads, held as string constants.
 */
namespace ProcessCodeTranslator.Constants
{
    public class SheetName
    {
        public const string SystemSettings = "System settings";

        public const string Functions = "Functions";

        public const string Constants = "Constants";

        public const string Sumoconv = "Sumoconv";

        public const string Unit = "Unit";

        public const string Code = "Code";

        public const string Structure = "Structure";

        /// <summary>
        /// Process-unit and model parameters share the value "Parameters", as do the two component
        /// sheets, so comparing a name with these constants cannot tell the pairs apart.
        /// </summary>
        public const string ProcessUnitParameters = "Parameters";

        public const string ProcessUnitComponents = "Components";

        public const string ModelParameters = "Parameters";

        public const string ModelComponents = "Components";

        public const string Cvar = "Calculated variables";

        public const string EquilibriumMatrix = "pH";

        public const string Species = "Species";

        public const string KineticMatrix = "Model";
    }
}
